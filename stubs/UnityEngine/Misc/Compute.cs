// Stand-in for Unity's ComputeShader and ComputeBuffer (engine): bound values and buffer contents are kept; Dispatch runs the shader's kernel on the CPU (a static method named by the asset).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class ComputeShader : Object
    {
        [SerializeField] private string m_Kernel;
        private MethodInfo m_KernelMethod;

        private readonly Dictionary<(int kernel, int id), object> m_Bindings = new Dictionary<(int, int), object>();
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void SetTexture(int kernelIndex, int nameID, Texture texture) => m_Bindings[(kernelIndex, nameID)] = texture;
        public void SetTexture(int kernelIndex, string name, Texture texture) => SetTexture(kernelIndex, Shader.PropertyToID(name), texture);
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) => m_Bindings[(kernelIndex, nameID)] = buffer;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => SetBuffer(kernelIndex, Shader.PropertyToID(name), buffer);
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => m_Values[nameID] = value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);

        internal T Get<T>(int kernelIndex, string name) => m_Bindings.TryGetValue((kernelIndex, Shader.PropertyToID(name)), out object value) ? (T)value : default;

        internal T Get<T>(string name) => m_Values.TryGetValue(Shader.PropertyToID(name), out object value) ? (T)value : default;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (m_KernelMethod == null && !string.IsNullOrEmpty(m_Kernel))
            {
                int dot = m_Kernel.LastIndexOf('.');
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(m_Kernel.Substring(0, dot))).FirstOrDefault(t => t != null);
                m_KernelMethod = type?.GetMethod(m_Kernel.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            }
            // The kernel runs at once on this thread, as a static method taking (ComputeShader,
            // int kernelIndex, int x, int y, int z), where Unity runs it on the GPU. m_Kernel is
            // split at its last dot into a full type name and a method name. If no such method is
            // found, Dispatch does nothing.
            m_KernelMethod?.Invoke(null, new object[] { this, kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ });
        }
    }

    public class ComputeBuffer : IDisposable
    {
        private byte[] m_Data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
            m_Data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }

        public void SetData(Array data) => Copy(data, true);

        public void GetData(Array data) => Copy(data, false);

        private void Copy(Array data, bool into)
        {
            int bytes = Math.Min(data.Length * Marshal.SizeOf(data.GetType().GetElementType()), m_Data.Length);
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                if (into) Marshal.Copy(handle.AddrOfPinnedObject(), m_Data, 0, bytes);
                else Marshal.Copy(m_Data, 0, handle.AddrOfPinnedObject(), bytes);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Release() => m_Data = null;

        public void Dispose() => Release();
    }
}
