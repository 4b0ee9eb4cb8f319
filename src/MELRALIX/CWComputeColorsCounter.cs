/*
 * Counts, on the GPU, how many pixels of a paintable texture match each registered CwColor inside
 * a mask texture, and caches the counts for callers. Count and TotalPainted start a recount once
 * the interval has passed, and non-preview paint events on the watched texture start one when a
 * mask is set. CountColors rebuilds the contribution list from CwColor.Instances, resizes the
 * compute buffers when the number of colors changes, dispatches the shader, and reads back
 * per-color counts plus the masked pixel total before raising OnUpdated. Disabling releases the
 * buffers and resets the stored color count, so the buffers are rebuilt on the next count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;
using Dalmelix.Vehicles;
using PaintCore;
using PaintIn3D;

namespace MELRALIX
{
    public class CWComputeColorsCounter : MonoBehaviour
    {
        [SerializeField]
        private CwPaintableMeshTexture m_PaintableTexture;
        [SerializeField]
        private Texture m_Mask;
        [SerializeField]
        private ComputeShader m_ComputShader;

        [SerializeField]
        private float m_Interval = 0.1f;

        /// <summary>
        /// Per-color pixel counts, indexed the same way as m_Contributions because PrepareColors
        /// rebuilds both together. It is empty until the first count runs.
        /// </summary>
        private uint[] m_Result = Array.Empty<uint>();
        /// <summary>
        /// A one-element array, because ComputeBuffer.SetData and GetData move arrays. It holds the
        /// number of masked pixels from the last dispatch.
        /// </summary>
        private uint[] m_Total = new uint[1];
        private ComputeBuffer m_ResultBuffer;
        private ComputeBuffer m_ColorsBuffer;
        private ComputeBuffer m_TotalMaskedPixelsBuffer;

        private List<CwColorCounter.Contribution> m_Contributions = new List<CwColorCounter.Contribution>();
        /// <summary>
        /// The number of colors the current buffers were sized for. A value of 0 forces
        /// PrepareColors to allocate them again.
        /// </summary>
        private int m_ColorCount;

        /// <summary>
        /// The earliest Time.time at which CountColors may run again.
        /// </summary>
        private float m_NextUpdate;

        public event Action OnUpdated;

        public uint Total => m_Total[0];

        public Texture MaskTexture { get => m_Mask; set { m_Mask = value; } }

        private void Awake()
        {
            // Delays the first count by one interval. Until that count runs, Count and
            // TotalPainted return 0 because no contributions or results exist yet.
            m_NextUpdate = Time.time + m_Interval;
        }

        /// <summary>
        /// Returns the cached count for a color, or 0 when the color is not among the current
        /// contributions.
        /// </summary>
        public long Count(CwColor color)
        {
            if (Time.time > m_NextUpdate)
            {
                CountColors();
            }

            int index = -1;

            for (int i = 0; i < m_Contributions.Count; i++)
            {
                if (m_Contributions[i].Color == color)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
                return 0L;

            // The search index is valid here because m_Result has one slot per contribution, in
            // the same order.
            return m_Result[index];
        }

        public long TotalPainted()
        {
            if (Time.time > m_NextUpdate)
            {
                CountColors();
            }

            // Sums only the per-color counts, so the result can differ from Total, which is the
            // masked pixel count.
            SumCounter<long> total = new();
            foreach (var result in m_Result)
            {
                total.Add(result);
            }

            return total.Sum;
        }

        private void OnEnable()
        {
            m_PaintableTexture.OnModified += OnPaintableUpdated;
        }

        private void OnDisable()
        {
            m_PaintableTexture.OnModified -= OnPaintableUpdated;
            m_ResultBuffer?.Release();
            m_ColorsBuffer?.Release();
            m_TotalMaskedPixelsBuffer?.Release();
            // Resetting to 0 makes the next PrepareColors see a size mismatch and recreate the
            // released buffers.
            m_ColorCount = 0;
        }

        private void OnPaintableUpdated(bool preview)
        {
            // Preview strokes are ignored, and nothing is counted while no mask is assigned.
            if (!preview && MaskTexture != null)
            {
                CountColors();
            }
        }

        private void CountColors()
        {
            // Throttles GPU work to at most one count per interval.
            if (Time.time < m_NextUpdate)
                return;

            // Returns before m_NextUpdate moves, so a call made while the texture is not activated
            // does not use up the interval, and the next call retries.
            if (!m_PaintableTexture.Activated)
                return;

            m_NextUpdate = Time.time + m_Interval;
            PrepareColors();
            CalculateColors();
            OnUpdated?.Invoke();
        }

        private void CalculateColors()
        {
            int colorCount = m_Contributions.Count;
            Color[] targetColors = new Color[colorCount];
            for (int i = 0; i < colorCount; i++)
            {
                // Colors are uploaded in contribution order, so shader color i lines up with
                // m_Result[i].
                targetColors[i] = m_Contributions[i].Color.Color;
            }

            Texture texture = m_PaintableTexture.Current;

            // Uploads the arrays that PrepareColors just zeroed, which clears the GPU counters
            // before the dispatch.
            m_ResultBuffer.SetData(m_Result);
            m_TotalMaskedPixelsBuffer.SetData(m_Total);
            m_ColorsBuffer.SetData(targetColors);

            m_ComputShader.SetTexture(0, "_InputTexture", texture);
            m_ComputShader.SetTexture(0, "_MaskTexture", MaskTexture);
            m_ComputShader.SetBuffer(0, "_TargetColors", m_ColorsBuffer);
            m_ComputShader.SetInt("_ColorCount", colorCount);
            m_ComputShader.SetBuffer(0, "_Result", m_ResultBuffer);
            m_ComputShader.SetBuffer(0, "_TotalMaskedPixels", m_TotalMaskedPixelsBuffer);

            // Uses one thread group per 8×8 pixel tile, rounded up so edge pixels are covered. For
            // example, a 1000-pixel width gives 125 groups and a 1001-pixel width gives 126.
            int dispatchX = Mathf.CeilToInt(texture.width / 8f);
            int dispatchY = Mathf.CeilToInt(texture.height / 8f);

            m_ComputShader.Dispatch(0, dispatchX, dispatchY, 1);
            // GetData waits for the GPU to finish, so this call stalls the main thread until the
            // counts are ready.
            m_ResultBuffer.GetData(m_Result);
            m_TotalMaskedPixelsBuffer.GetData(m_Total);
        }

        private void PrepareColors()
        {
            ClearContributions();

            foreach (var color in CwColor.Instances)
            {
                // Reuses pooled Contribution objects where available. ClearContributions returns
                // them to the pool.
                var contribution = CwColorCounter.Contribution.Pool.Count > 0
                    ? CwColorCounter.Contribution.Pool.Pop()
                    : new CwColorCounter.Contribution();

                Color32 instanceColor = color.Color;
                contribution.Color = color;
                contribution.Count = 0;
                contribution.R = instanceColor.r;
                contribution.G = instanceColor.g;
                contribution.B = instanceColor.b;
                contribution.A = instanceColor.a;

                m_Contributions.Add(contribution);

            }

            m_Total[0] = 0;
            // A fresh, zeroed array sized to the current color count.
            m_Result = new uint[m_Contributions.Count];

            // Buffers are reallocated only when the color count changes. The colors buffer uses a
            // 16-byte stride, which is four floats per Color.
            if (m_Contributions.Count != m_ColorCount)
            {
                m_ColorCount = m_Contributions.Count;
                m_ResultBuffer?.Release();
                m_TotalMaskedPixelsBuffer?.Release();
                m_ColorsBuffer?.Release();

                m_ResultBuffer = new ComputeBuffer(m_ColorCount, sizeof(uint));
                m_TotalMaskedPixelsBuffer = new ComputeBuffer(m_Total.Length, sizeof(uint));
                m_ColorsBuffer = new ComputeBuffer(m_ColorCount, sizeof(float) * 4);
            }
        }

        private void ClearContributions()
        {
            // Pushes every current contribution back into the shared pool before the list is
            // emptied.
            for (int i = m_Contributions.Count - 1; i >= 0; i--)
                CwColorCounter.Contribution.Pool.Push(m_Contributions[i]);

            m_Contributions.Clear();
        }
    }
}
