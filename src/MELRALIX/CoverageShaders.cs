/*
 * CPU versions of compute kernels. Each reads its parameters from the shader, finds the paintable
 * texture bound as its source and hands Run a per-pixel callback that adds to a uint result array.
 * Run walks the source's stored pixels that pass the mask and then writes the array into the named
 * ComputeBuffer, so the buffer is written even when nothing was counted.
 */
using PaintCore;
using UnityEngine;

namespace MELRALIX
{
    /// <summary>
    /// The kernels of the body's compute shaders (coverage detection, coverage statistics, colour
    /// counting, texture comparing), run by the engine on the CPU over the paintable textures' pixels.
    /// Coverage texture channels: R original paint, G fresh fill, B fresh paint; none of them is bare metal.
    /// </summary>
    public static class CoverageShaders
    {
        public static void DetectCoverage(ComputeShader shader, int kernel, int x, int y, int z)
        {
            CwPaintableTexture source = CwPaintableTexture.Find(shader.Get<Texture>(kernel, "_SourceTexture"));
            CwPaintableTexture cover = CwPaintableTexture.Find(shader.Get<Texture>(kernel, "_CoverTexture"));
            int channel = shader.Get<int>("_MainChannel");
            // The 0..1 threshold becomes a byte by truncation, so 0.5 gives 127.
            byte limit = (byte)(shader.Get<float>("_Treshold") * 255f);
            Vector4 mask = shader.Get<Vector4>("_ChannelsMask");
            // result[0] counts masked pixels. result[1] counts those whose main channel reaches
            // the limit and where any channel of the cover texture selected in _ChannelsMask also
            // reaches it.
            Run(shader, kernel, source, 2, (u, v, pixel, r) =>
            {
                // Without a cover texture result[1] stays 0, while result[0] still counts.
                if (CwPaintableTexture.GetChannel(pixel, channel) < limit || cover == null)
                    return;
                Color32 covered = cover.Sample(u, v);
                for (int c = 0; c < 4; c++)
                {
                    if (mask[c] > 0f && CwPaintableTexture.GetChannel(covered, c) >= limit)
                    {
                        // Returning after the first matching channel makes each pixel count at
                        // most once.
                        r[1]++;
                        return;
                    }
                }
            });
        }

        public static void CoverageStatistics(ComputeShader shader, int kernel, int x, int y, int z)
        {
            Run(shader, kernel, CwPaintableTexture.Find(shader.Get<Texture>(kernel, "_SourceTexture")), 5, (u, v, pixel, r) =>
            {
                // Slots 1 to 3 count R, G and B at 128 or more. Slot 4 counts pixels where none of
                // the three reaches 128.
                if (pixel.r >= 128) r[1]++;
                if (pixel.g >= 128) r[2]++;
                if (pixel.b >= 128) r[3]++;
                if (pixel.r < 128 && pixel.g < 128 && pixel.b < 128) r[4]++;
            });
        }

        public static void CountColors(ComputeShader shader, int kernel, int x, int y, int z)
        {
            int count = shader.Get<int>("_ColorCount");
            var colors = new Color[count];
            shader.Get<ComputeBuffer>(kernel, "_TargetColors").GetData(colors);
            // Every masked pixel, transparent ones included, is counted into its own buffer.
            // countTotal is false, so result[i] lines up with colors[i].
            uint[] totals = new uint[1];
            Run(shader, kernel, CwPaintableTexture.Find(shader.Get<Texture>(kernel, "_InputTexture")), count, (u, v, pixel, r) =>
            {
                totals[0]++;
                if (pixel.a < 128)
                    return;
                int best = -1;
                // The nearest target colour wins if its squared RGB distance is under 0.05. Pixel
                // (255,0,0) against a red of 0.9 gives 0.01 and counts, while against 0.7 it gives
                // 0.09 and does not. Strict less-than keeps the earlier index on a tie.
                float bestDistance = 0.05f;
                for (int i = 0; i < count; i++)
                {
                    Color color = colors[i];
                    float distance = Sq(pixel.r / 255f - color.r) + Sq(pixel.g / 255f - color.g) + Sq(pixel.b / 255f - color.b);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = i;
                    }
                }
                if (best >= 0) r[best]++;
            }, "_Result", false);
            shader.Get<ComputeBuffer>(kernel, "_TotalMaskedPixels").SetData(totals);
        }

        /// <summary>
        /// The paint-shape comparer's kernel: counts the pixels inside the mask (result[0]) and those whose every
        /// channel is within the threshold of the target's (result[1]).
        /// </summary>
        public static void CompareTextures(ComputeShader shader, int kernel, int x, int y, int z)
        {
            // A target that is not a Texture2D gives null, and every pixel is then compared with
            // clear, all channels 0.
            Texture2D target = shader.Get<Texture>(kernel, "_targetTexture") as Texture2D;
            float threshold = shader.Get<float>("_threshold");
            Run(shader, kernel, CwPaintableTexture.Find(shader.Get<Texture>(kernel, "_baseTexture")), 2, (u, v, pixel, r) =>
            {
                Color wanted = target != null ? target.GetPixelBilinear(u, v) : Color.clear;
                // Alpha is compared too. With threshold 0.1, a pixel that differs by 0.12 in any
                // one channel is not counted.
                if (Mathf.Abs(pixel.r / 255f - wanted.r) <= threshold && Mathf.Abs(pixel.g / 255f - wanted.g) <= threshold &&
                    Mathf.Abs(pixel.b / 255f - wanted.b) <= threshold && Mathf.Abs(pixel.a / 255f - wanted.a) <= threshold)
                    r[1]++;
            }, "_result", true, "_maskTexture");
        }

        private static float Sq(float value) => value * value;

        /// <summary>
        /// Visits every pixel of the source inside the bound mask (its red channel), counting the
        /// visited ones in result[0] when asked, and writes the result buffer back.
        /// </summary>
        private static void Run(ComputeShader shader, int kernel, CwPaintableTexture source, int size, System.Action<float, float, Color32, uint[]> pixelKernel, string buffer = "_Result", bool countTotal = true, string maskName = "_MaskTexture")
        {
            // The caller sets the size. With no source, or an inactive one, the array stays all
            // zeros.
            uint[] result = new uint[size];
            if (source != null && source.Activated)
            {
                CwPaintableTexture mask = CwPaintableTexture.Find(shader.Get<Texture>(kernel, maskName));
                int width = source.StoredWidth, height = source.StoredHeight;
                for (int py = 0; py < height; py++)
                {
                    for (int px = 0; px < width; px++)
                    {
                        // UVs sample pixel centres: with width 4, px 0 maps to u 0.125.
                        float u = (px + 0.5f) / width, v = (py + 0.5f) / height;
                        // A mask red value below 128 drops the pixel. A missing or inactive mask
                        // lets every pixel through.
                        if (mask != null && mask.Activated && mask.Sample(u, v).r < 128)
                            continue;
                        if (countTotal) result[0]++;
                        // Pixels are stored row by row, so the index is py * width + px.
                        pixelKernel(u, v, source.Pixels[py * width + px], result);
                    }
                }
            }
            shader.Get<ComputeBuffer>(kernel, buffer).SetData(result);
        }
    }
}
