/*
 * Counts, on the GPU, how many pixels of a paintable texture match a target texture inside a mask,
 * and limits how often this runs. Setup stores the textures, subscribes to the paintable texture's
 * OnModified event to set a dirty flag, and creates a compute buffer for two counters.
 * GetCompareData runs the compute shader only when the flag is set and the interval since the last
 * run has passed; otherwise it returns the last counts. OnDestroy releases the buffer and the
 * subscription.
 */
using PaintCore;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public struct CompareTexturesData
    {
        public uint TotalPixels;
        public uint EqualPixels;

        public CompareTexturesData (uint totalPixels, uint equalPixels)
        {
            TotalPixels = totalPixels;
            EqualPixels = equalPixels;
        }

        /// <summary>
        /// Fraction of matching pixels. For example, 300 equal pixels out of 1200 give 0.25; zero
        /// total pixels gives 0 instead of dividing by zero.
        /// </summary>
        public float EqualProgress => TotalPixels > 0 ? (float)EqualPixels / TotalPixels : 0f;
    }

    public class PaintableTextureComparer : MonoBehaviour
    {
        /// <summary>
        /// Minimum number of seconds between two shader runs.
        /// </summary>
        [SerializeField] private float _interval = 0.1f;
        /// <summary>
        /// Passed to the shader as _threshold.
        /// </summary>
        [SerializeField] private float _treshold = 0.1f;

        private CwPaintableTexture _paintableTexture;
        private Texture _mask;
        private Texture _targetTexture;
        [SerializeField] private ComputeShader _compareComputeShader;
        /// <summary>
        /// Index 0 holds the total pixel count and index 1 the equal pixel count, the order
        /// GetCompareData uses to build CompareTexturesData.
        /// </summary>
        private readonly uint[] _result = new uint[2];
        private float _updateTime;
        
        /// <summary>
        /// Starts set, so the first GetCompareData call runs the shader.
        /// </summary>
        private bool _isDirty = true;
        private ComputeBuffer _resultBuffer;
        
        private static readonly int BaseTexture = Shader.PropertyToID("_baseTexture");
        private static readonly int MaskTexture = Shader.PropertyToID("_maskTexture");
        private static readonly int TargetTexture = Shader.PropertyToID("_targetTexture");
        private static readonly int Threshold = Shader.PropertyToID("_threshold");
        private static readonly int Result = Shader.PropertyToID("_result");

        public void Setup (CwPaintableTexture paintableTexture, Texture mask, Texture targetTexture)
        {
            _paintableTexture = paintableTexture;
            _mask = mask;
            _targetTexture = targetTexture;
            _paintableTexture.OnModified += OnPaintableModified;

            // Two elements with a 4-byte stride, one uint for each entry of _result.
            _resultBuffer = new ComputeBuffer(_result.Length, 4 );
        }

        public CompareTexturesData GetCompareData ()
        {
            if (_isDirty && _updateTime <= Time.time)
            {
                UpdateData();
            }

            return new CompareTexturesData(_result[0], _result[1]);
        }

        /// <summary>
        /// Ignores preview modifications, so only committed paint sets the dirty flag.
        /// </summary>
        private void OnPaintableModified (bool preview)
        {
            if (preview) return;
            _isDirty = true;
        }

        private void UpdateData ()
        {
            for (int i = 0; i < _result.Length; i++)
            {
                _result[i] = 0;
            }
            // Uploads zeroed counters, so each run starts from zero rather than from the previous
            // result.
            _resultBuffer.SetData(_result);

            var texture = _paintableTexture.Current;

            _compareComputeShader.SetTexture(0, BaseTexture, texture);
            _compareComputeShader.SetTexture(0, MaskTexture, _mask);
            _compareComputeShader.SetTexture(0, TargetTexture, _targetTexture);
            
            _compareComputeShader.SetBuffer(0, Result, _resultBuffer);
            _compareComputeShader.SetFloat(Threshold, _treshold);
            
            // One thread group for each 8-pixel span, rounded up. For example, a 1001 by 600
            // texture gives 126 by 75 groups.
            int threadGroupsX = Mathf.CeilToInt(texture.width / 8.0f);
            int threadGroupsY = Mathf.CeilToInt(texture.height / 8.0f);
            _compareComputeShader.Dispatch(0, threadGroupsX, threadGroupsY, 1);
            
            // Reads the counters back into _result, where GetCompareData takes them from.
            _resultBuffer.GetData(_result);

            // Blocks the next run until the interval has passed from now.
            _updateTime = Time.time + _interval;
        }

        public void OnDestroy ()
        {
            _resultBuffer?.Dispose();
            
            if (_paintableTexture != null)
            {
                _paintableTexture.OnModified -= OnPaintableModified;
            }
        }
    }
}
