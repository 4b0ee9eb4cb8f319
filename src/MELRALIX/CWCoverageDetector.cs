/*
 * Measures paint coverage with compute shaders, for any number of registered source texture and
 * channel pairs against the watched paintable texture, and also keeps overall paint statistics.
 * CreateCoverageData registers a source and returns a GUID key. Lookups by that key recompute the
 * entry only when it is dirty, its texture is activated and its interval has elapsed. OnModified
 * events mark every entry and the statistics dirty. Both passes share one five-slot result buffer,
 * which is zeroed before each dispatch, created on enable and released on disable. Only the
 * per-source pass raises OnUpdated.
 */
using Dalmelix.Vehicles;
using PaintCore;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MELRALIX
{
    public class CWCoverageDetector : MonoBehaviour, PaintableCarElement.IUpdatedEvent
    {
        [SerializeField]
        private CwPaintableTexture m_PaintableTexture;
        [SerializeField]
        private Texture m_Mask;
        [SerializeField]
        private ComputeShader m_CoverageDetectionShader;
        [SerializeField]
        private ComputeShader m_CoverageStatisticsShader;

        [SerializeField]
        private float m_Interval = 0.1f;
        [SerializeField]
        private float m_Treshold = 0.9f;

        /// <summary>
        /// The detection pass reads slot 0 as the total and slot 1 as covered. The statistics pass
        /// reads all five slots.
        /// </summary>
        private uint[] m_Result = new uint[5];
        private ComputeBuffer m_ResultBuffer;
        /// <summary>
        /// Keyed by the GUID string that CreateCoverageData returns.
        /// </summary>
        private Dictionary<string, CoverageData> m_CoverageData = new();
        private CoverageStatistics m_CoverageStatistics;

        class CoverageData
        {
            public CwPaintableTexture Texture;
            public CwChannel Channel;
            public Vector4 Mask;
            /// <summary>
            /// The earliest Time.time at which this entry may be recomputed.
            /// </summary>
            public float UpdateTime;
            public bool IsDirty;
            public uint Total;
            public uint Covered;
            /// <summary>
            /// The highest covered count seen so far. It only ever grows.
            /// </summary>
            public uint MaxCovered;

            public CoverageData(CwPaintableTexture texture, CwChannel channel, Vector4 mask)
            {
                Texture = texture;
                Channel = channel;
                Mask = mask;
                // Starts dirty so the first TryUpdateData computes the entry.
                IsDirty = true;
            }
        }

        public event UnityAction OnUpdated;

        public Texture MaskTexture { get => m_Mask; set { m_Mask = value; } }

        private void OnEnable()
        {
            m_PaintableTexture.OnModified += OnPaintableModfied;
            m_ResultBuffer = new ComputeBuffer(m_Result.Length, sizeof(uint));
            // Marked dirty so the first GetStatistics call runs the statistics pass.
            m_CoverageStatistics.IsDirty = true;
        }
        private void OnDisable()
        {
            m_PaintableTexture.OnModified -= OnPaintableModfied;
            m_ResultBuffer.Release();
        }

        public string CreateCoverageData(CwPaintableTexture texture, CwChannel channel, Vector4 mask)
        {
            CoverageData coverage = new CoverageData(texture, channel, mask);
            // Each call gets a new key, so registering the same texture and channel twice creates
            // two independent entries.
            string hash = Guid.NewGuid().ToString();
            m_CoverageData.Add(hash, coverage);

            // Computes the entry at once if its texture is activated. Otherwise the entry stays
            // dirty until a later lookup.
            TryUpdateData(coverage);

            return hash;
        }

        public CoverageStatistics GetStatistics()
        {
            // When the statistics are clean, or the interval has not elapsed, the cached values
            // are returned without a dispatch.
            if(m_CoverageStatistics.IsDirty && Time.time >= m_CoverageStatistics.UpdateTime)
            {
                UpdateStatistics();
            }

            return m_CoverageStatistics;
        }

        public bool HasValue(string hash)
        {
            // Becomes true once any update has seen a covered count above 0, and stays true after
            // that.
            return GetCoverageData(hash).MaxCovered != 0;
        }

        public long GetCoverPixels(string hash)
        {
            var coverage = GetCoverageData(hash);

            // Returns 0 whenever the total is 0, whatever the covered count is.
            if (coverage.Total == 0)
                return 0;

            return coverage.Covered;
        }

        CoverageData GetCoverageData(string hash)
        {
            // An unknown key yields null.
            if (!m_CoverageData.ContainsKey(hash))
                return null;

            CoverageData coverage = m_CoverageData[hash];

            TryUpdateData(coverage);

            return coverage;
        }

        private void OnPaintableModfied(bool preview)
        {
            // The preview flag is ignored, so preview strokes also mark everything dirty.
            m_CoverageStatistics.IsDirty = true;

            foreach (var data in m_CoverageData.Values)
            {
                data.IsDirty = true;
            }
        }

        private void TryUpdateData(CoverageData coverageData)
        {
            // All three conditions must hold. A clean entry is never recomputed, even after its
            // interval has passed.
            if (coverageData.Texture.Activated && coverageData.IsDirty && coverageData.UpdateTime <= Time.time)
            {
                UpdateData(coverageData);
            }
        }

        private void UpdateData(CoverageData coverageData)
        {
            RenderTexture source = coverageData.Texture.Current;
          
            // Zeroes the shared array before upload, because the same buffer also serves the
            // statistics pass.
            ClearResults();   

            m_ResultBuffer.SetData(m_Result);

            m_CoverageDetectionShader.SetTexture(0, "_SourceTexture", source);
            // The watched texture is the cover layer that is compared against the registered
            // source.
            m_CoverageDetectionShader.SetTexture(0, "_CoverTexture", m_PaintableTexture.Current);
            m_CoverageDetectionShader.SetTexture(0, "_MaskTexture", m_Mask);
            m_CoverageDetectionShader.SetBuffer(0, "_Result", m_ResultBuffer);
            // Passes the channel index from GetChannel and the per-entry channel mask to the
            // shader.
            m_CoverageDetectionShader.SetInt("_MainChannel", GetChannel(coverageData.Channel));
            m_CoverageDetectionShader.SetFloat("_Treshold", m_Treshold);
            m_CoverageDetectionShader.SetVector("_ChannelsMask", coverageData.Mask);

            // Dispatch size follows the source texture, one group per 8×8 tile, rounded up.
            int dispatchX = Mathf.CeilToInt(source.width / 8f);
            int dispatchY = Mathf.CeilToInt(source.height / 8f);
            m_CoverageDetectionShader.Dispatch(0, dispatchX, dispatchY, 1);
            m_ResultBuffer.GetData(m_Result);

            coverageData.IsDirty = false;
            // Clearing the dirty flag and scheduling the next allowed update mean that repeated
            // lookups within the interval reuse these numbers.
            coverageData.UpdateTime = Time.time + m_Interval;
            coverageData.Total = m_Result[0];
            coverageData.Covered = m_Result[1];
            if(coverageData.Covered > coverageData.MaxCovered)
            {
                coverageData.MaxCovered = coverageData.Covered;
            }

            OnUpdated?.Invoke();
        }

        private void UpdateStatistics()
        {
            ClearResults();

            m_ResultBuffer.SetData(m_Result);

            var source = m_PaintableTexture.Current;
            m_CoverageStatisticsShader.SetTexture(0, "_SourceTexture", source);
            m_CoverageStatisticsShader.SetTexture(0, "_MaskTexture", m_Mask);
            m_CoverageStatisticsShader.SetBuffer(0, "_Result", m_ResultBuffer);

            int dispatchX = Mathf.CeilToInt(source.width / 8f);
            int dispatchY = Mathf.CeilToInt(source.height / 8f);
            m_CoverageStatisticsShader.Dispatch(0, dispatchX, dispatchY, 1);

            m_ResultBuffer.GetData(m_Result);

            m_CoverageStatistics.Total = m_Result[0];
            m_CoverageStatistics.OriginalPaint = m_Result[1];
            m_CoverageStatistics.FreshFill = m_Result[2];
            m_CoverageStatistics.FreshPaint = m_Result[3];
            m_CoverageStatistics.MetalVisible = m_Result[4];
            m_CoverageStatistics.IsDirty = false;
            m_CoverageStatistics.UpdateTime = Time.time + m_Interval;
        }

        private void ClearResults()
        {
            for (int i = 0; i < m_Result.Length; i++)
            {
                m_Result[i] = 0;
            }
        }

        /// <summary>
        /// Maps Red, Green, Blue and Alpha to 0–3. Any other value falls back to 0.
        /// </summary>
        private int GetChannel(CwChannel channel)
        {
            switch (channel)
            {
                case CwChannel.Red:
                    return 0;
                case CwChannel.Green:
                    return 1;
                case CwChannel.Blue:
                    return 2;
                case CwChannel.Alpha:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
