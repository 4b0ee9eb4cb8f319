/*
 * Scores a single value as 1 (perfect), a fraction between 0 and 1, or -1 (failed), using one of
 * three directions. Greater and Lower each use a single mess threshold and a single perfect
 * threshold, while Between uses a perfect band inside a wider mess band. Min and Max are fixed
 * bounds set only by the constructor, and EvaluateQuality does not read them.
 */
using System;
using UnityEngine;

namespace Dalmelix.Fluids
{
    [Serializable]
    public class ValueRange
    {
        public enum Mode
        {
            Greater,
            Lower,
            Between
        }

        [HideInInspector, SerializeField] 
        private float m_Min;  // Not editable value range. Changing lead to incorrect values for inspector's min and max value.
        [HideInInspector, SerializeField] 
        private float m_Max = 1f; // Not editable value range. Changing lead to incorrect values for inspector's min and max value.
        public Mode Direction = Mode.Lower;

        public float PerfectValue;
        public float MessValue;
        public Vector2 PerfectRange;
        public Vector2 MessRange;
        
        public float Min => m_Min;
        public float Max => m_Max;

        public ValueRange(float min, float max)
        {
            m_Min = min;
            m_Max = max;
        }

        private bool IsRangeMode => Direction == Mode.Between;

        public float EvaluateQuality(float value)
        {
            switch (Direction)
            {
                // The score rises from the mess threshold up to the perfect one. With Mess 20 and
                // Perfect 60, a value of 40 gives 0.5, 10 gives -1 and 70 gives 1.
                case Mode.Greater:
                    if (value < MessValue)
                    {
                        return -1f;
                    }

                    if (value < PerfectValue)
                    {
                        return Mathf.InverseLerp(MessValue, PerfectValue, value);
                    }

                    return 1f;
                // This is the mirror case: the score falls as the value climbs. With Perfect 10
                // and Mess 50, a value of 30 gives InverseLerp 0.5, then Lerp(1, 0, 0.5) = 0.5. A
                // value of 60 gives -1.
                case Mode.Lower:
                    if (value > MessValue)
                    {
                        return -1f;
                    }

                    if (value > PerfectValue)
                    {
                        return Mathf.Lerp(1f, 0f, Mathf.InverseLerp(PerfectValue, MessValue, value));
                    }

                    return 1f;
                // With PerfectRange (40, 60) and MessRange (20, 80): 50 gives 1, 30 gives
                // InverseLerp(20, 40, 30) = 0.5, 70 gives InverseLerp(80, 60, 70) = 0.5, and 90
                // gives -1.
                case Mode.Between:
                    if (value >= PerfectRange.x && value <= PerfectRange.y)
                    {
                        return 1f;
                    }

                    if (value < MessRange.x || value > MessRange.y)
                    {
                        return -1f;
                    }
                    
                    // Clamped below 1 so a value outside the perfect band never counts as perfect.
                    float score = value < PerfectRange.x
                        ? Mathf.InverseLerp(MessRange.x, PerfectRange.x, value)
                        : Mathf.InverseLerp(MessRange.y, PerfectRange.y, value);
                    return Mathf.Clamp(score, 0f, 0.99f);
            }

            // This is reached only for a Direction value outside the three named members, which is
            // then treated as a failure.
            return -1f;
        }
    }
}
