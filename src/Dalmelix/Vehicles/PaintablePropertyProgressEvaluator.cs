using System;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    /// <summary>
    /// Turns a pixel count over a total into a progress from 0 (untouched) to 1 (done): the ratio,
    /// inverted for properties whose count is what remains, mapped through a band so that a ratio
    /// at or past its ends counts as exactly 0 or 1.
    /// </summary>
    [Serializable]
    public class PaintablePropertyProgressEvaluator
    {
        [SerializeField] private bool _invert;
        [SerializeField] private Vector2 _range = new Vector2(0f, 1f);

        public float Evaluate(float current, float total)
        {
            float ratio = total > 0f ? Mathf.Clamp01(current / total) : 0f;

            if (_invert)
                ratio = 1f - ratio;

            if (ratio <= _range.x) return 0f;
            if (ratio >= _range.y) return 1f;

            return Mathf.InverseLerp(_range.x, _range.y, ratio);
        }
    }
}
