// Stand-in for Paint in 3D's PaintCore.CwPaintableTexture: a small in-memory RGBA texture that decals paint and counters read, activated at its Start or by the first paint that reaches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace PaintCore
{
    public class CwPaintableTexture : MonoBehaviour
    {
        /// <summary>
        /// Stored pixels are capped at 128 per side whatever Width and Height say, unlike Paint in
        /// 3D, which paints at the full set size.
        /// </summary>
        public const int MaxStoredSize = 128;
        private static readonly byte[] s_DataTag = { (byte)'C', (byte)'W', (byte)'P', (byte)'X' };
        private static readonly Dictionary<Texture, CwPaintableTexture> s_ByTexture = new Dictionary<Texture, CwPaintableTexture>();
        private static readonly List<CwPaintableTexture> s_Instances = new List<CwPaintableTexture>();

        [SerializeField] private CwGroup group;
        [SerializeField] private int width = 64;
        [SerializeField] private int height = 64;
        [SerializeField] private Color color = Color.white;

        private Color32[] m_Pixels;
        private int m_StoredWidth;
        private int m_StoredHeight;
        private RenderTexture m_Current;

        public event Action<bool> OnModified;

        internal static IReadOnlyList<CwPaintableTexture> Instances => s_Instances;

        public CwGroup Group { get => group; set => group = value; }
        public int Width { get => width; set => width = value; }
        public int Height { get => height; set => height = value; }
        public Color Color { get => color; set => color = value; }
        public bool Activated => m_Pixels != null;
        /// <summary>
        /// Pixels live only in the managed array; this render texture is never written and serves
        /// only as a lookup key, whereas in Paint in 3D it holds the painted image.
        /// </summary>
        public RenderTexture Current => m_Current;
        public Texture LocalMaskTexture { get; set; }
        public CwChannel LocalMaskChannel { get; set; }
        internal int StoredWidth => m_StoredWidth;
        internal int StoredHeight => m_StoredHeight;
        internal Color32[] Pixels => m_Pixels;

        protected virtual void OnEnable() => s_Instances.Add(this);

        protected virtual void OnDisable() => s_Instances.Remove(this);

        protected virtual void Start()
        {
            if (!Activated)
                Activate();
        }

        protected virtual void OnDestroy()
        {
            if (m_Current != null)
                s_ByTexture.Remove(m_Current);
        }

        public void Activate()
        {
            if (!Activated)
                Allocate(Mathf.Clamp(width, 1, MaxStoredSize), Mathf.Clamp(height, 1, MaxStoredSize));
        }

        public void Clear()
        {
            Allocate(Mathf.Clamp(width, 1, MaxStoredSize), Mathf.Clamp(height, 1, MaxStoredSize));
            NotifyOnModified(false);
        }

        public void NotifyOnModified(bool preview = false) => OnModified?.Invoke(preview);

        /// <summary>
        /// Unlike Paint in 3D, which returns PNG-encoded bytes, this stub writes its own four-byte
        /// tag and then zlib-compressed width, height and RGBA bytes; convertBack is ignored.
        /// </summary>
        public byte[] GetPngData(bool convertBack = false)
        {
            if (!Activated)
                return null;

            using var output = new MemoryStream();
            output.Write(s_DataTag, 0, s_DataTag.Length);
            using (var writer = new BinaryWriter(new ZLibStream(output, CompressionLevel.Fastest, true)))
            {
                writer.Write(m_StoredWidth);
                writer.Write(m_StoredHeight);
                foreach (Color32 pixel in m_Pixels)
                {
                    writer.Write(pixel.r);
                    writer.Write(pixel.g);
                    writer.Write(pixel.b);
                    writer.Write(pixel.a);
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Only data written by GetPngData above is accepted; real PNG bytes fail the tag check and
        /// load nothing, unlike Paint in 3D, which decodes PNG images.
        /// </summary>
        public void LoadFromData(byte[] data, bool allowResize = true)
        {
            if (data == null || data.Length < s_DataTag.Length || data[0] != s_DataTag[0] || data[1] != s_DataTag[1] || data[2] != s_DataTag[2] || data[3] != s_DataTag[3])
            {
                Debug.LogWarning($"{name}: texture data not recognised; nothing loaded.");
                return;
            }

            using var input = new MemoryStream(data, s_DataTag.Length, data.Length - s_DataTag.Length);
            using var reader = new BinaryReader(new ZLibStream(input, CompressionMode.Decompress));
            int w = reader.ReadInt32();
            int h = reader.ReadInt32();
            var pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

            if (Activated && !allowResize && (w != m_StoredWidth || h != m_StoredHeight))
            {
                Debug.LogWarning($"{name}: texture data is {w}x{h}, not {m_StoredWidth}x{m_StoredHeight}; nothing loaded.");
                return;
            }

            Allocate(w, h);
            m_Pixels = pixels;
        }

        internal Color32 Sample(float u, float v)
        {
            int x = Mathf.Clamp((int)(u * m_StoredWidth), 0, m_StoredWidth - 1);
            int y = Mathf.Clamp((int)(v * m_StoredHeight), 0, m_StoredHeight - 1);
            return m_Pixels[y * m_StoredWidth + x];
        }

        internal void PaintDisc(Vector2 centerUV, float radiusUV, Color paint, Vector4 channelMask, float strength)
        {
            if (strength <= 0f)
                return;
            // A paint that comes before the texture's own Start (a car set up as its scene starts) activates it first.
            Activate();

            CwPaintableTexture mask = LocalMaskTexture != null ? Find(LocalMaskTexture) : null;
            int maskChannel = (int)LocalMaskChannel;
            Color32 target = paint;

            int minX = Mathf.Max(0, Mathf.FloorToInt((centerUV.x - radiusUV) * m_StoredWidth));
            int maxX = Mathf.Min(m_StoredWidth - 1, Mathf.CeilToInt((centerUV.x + radiusUV) * m_StoredWidth));
            int minY = Mathf.Max(0, Mathf.FloorToInt((centerUV.y - radiusUV) * m_StoredHeight));
            int maxY = Mathf.Min(m_StoredHeight - 1, Mathf.CeilToInt((centerUV.y + radiusUV) * m_StoredHeight));

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    float u = (x + 0.5f) / m_StoredWidth;
                    float v = (y + 0.5f) / m_StoredHeight;
                    float du = u - centerUV.x;
                    float dv = v - centerUV.y;
                    if (du * du + dv * dv > radiusUV * radiusUV)
                        continue;

                    float weight = Mathf.Clamp01(strength);
                    if (mask != null && mask.Activated)
                        weight *= GetChannel(mask.Sample(u, v), maskChannel) / 255f;
                    if (weight <= 0f)
                        continue;

                    int index = y * m_StoredWidth + x;
                    Color32 before = m_Pixels[index];
                    Color32 after = before;
                    after.r = Blend(before.r, target.r, weight * channelMask.x);
                    after.g = Blend(before.g, target.g, weight * channelMask.y);
                    after.b = Blend(before.b, target.b, weight * channelMask.z);
                    after.a = Blend(before.a, target.a, weight * channelMask.w);
                    m_Pixels[index] = after;
                }
            }
        }

        internal static CwPaintableTexture Find(Texture texture) =>
            texture != null && s_ByTexture.TryGetValue(texture, out CwPaintableTexture owner) && owner ? owner : null;

        internal static byte GetChannel(Color32 pixel, int channel) => channel switch
        {
            0 => pixel.r,
            1 => pixel.g,
            2 => pixel.b,
            _ => pixel.a
        };

        private static byte Blend(byte from, byte to, float t) => (byte)Mathf.RoundToInt(Mathf.Lerp(from, to, Mathf.Clamp01(t)));

        private void Allocate(int w, int h)
        {
            if (m_Current == null || m_StoredWidth != w || m_StoredHeight != h)
            {
                if (m_Current != null)
                    s_ByTexture.Remove(m_Current);
                m_Current = new RenderTexture(w, h, 0);
                s_ByTexture[m_Current] = this;
            }

            m_StoredWidth = w;
            m_StoredHeight = h;
            m_Pixels = new Color32[w * h];
            Color32 fill = color;
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = fill;
        }
    }
}
