/*
 * Stores a ValueRange as a standalone asset so that several configurations can point to the same
 * thresholds, and sends scoring straight to that range.
 */
using UnityEngine;

namespace Dalmelix.Fluids
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Value Range")]
    public class ScriptableValueRange : ScriptableObject
    {
        private enum RangeMode
        {
            Normalized,
            Valued
        }

        [SerializeField] private RangeMode m_Mode;

        public ValueRange Value = new ValueRange(0f, 1f);

        public float EvaluateQuality(float value) => Value.EvaluateQuality(value);

        /// <summary>
        /// Assigns a new ValueRange with fixed bounds of 0 to 1 or 0 to 100, depending on the mode.
        /// Any direction and thresholds set on the previous instance are lost.
        /// </summary>
        private void UpdateValuesRange()
        {
            switch (m_Mode)
            {
                case RangeMode.Normalized:
                    Value = new ValueRange(0f, 1f);
                    return;
                case RangeMode.Valued:
                    Value = new ValueRange(0f, 100f);
                    return;
            }
        }
    }
}
