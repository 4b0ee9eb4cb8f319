// Stand-in for Paint in 3D's PaintCore.CwChannelCounter: counts the pixels of a paintable texture whose channels are set, inside a mask.
using System;
using UnityEngine;

namespace PaintCore
{
    public class CwChannelCounter : CwTextureCounter
    {
        [SerializeField] private Texture maskTexture;
        [SerializeField, Range(0f, 1f)] private float threshold = 0.5f;

        public CwPaintableTexture PaintableTexture => paintableTexture;

        public Texture MaskTexture
        {
            get => maskTexture;
            set
            {
                maskTexture = value;
                m_Dirty = true;
            }
        }

        public int Total { get; private set; }
        public int CountR { get; private set; }
        public int CountG { get; private set; }
        public int CountB { get; private set; }
        public int CountA { get; private set; }

        public int Get(CwChannel channel) => channel switch
        {
            CwChannel.Red => CountR,
            CwChannel.Green => CountG,
            CwChannel.Blue => CountB,
            _ => CountA
        };

        public void MarkMaskReaderAsDirty() => m_Dirty = true;

        protected override void Recount()
        {
            CwPaintableTexture mask = CwPaintableTexture.Find(maskTexture);
            Color32[] pixels = paintableTexture.Pixels;
            int width = paintableTexture.StoredWidth;
            int height = paintableTexture.StoredHeight;
            byte limit = (byte)Mathf.Clamp(Mathf.CeilToInt(threshold * 255f), 1, 255);
            int total = 0, r = 0, g = 0, b = 0, a = 0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (mask != null && mask.Activated && mask.Sample((x + 0.5f) / width, (y + 0.5f) / height).r < limit)
                        continue;

                    Color32 pixel = pixels[y * width + x];
                    total++;
                    if (pixel.r >= limit) r++;
                    if (pixel.g >= limit) g++;
                    if (pixel.b >= limit) b++;
                    if (pixel.a >= limit) a++;
                }
            }

            Total = total;
            CountR = r;
            CountG = g;
            CountB = b;
            CountA = a;
            RaiseUpdated();
        }
    }
}
