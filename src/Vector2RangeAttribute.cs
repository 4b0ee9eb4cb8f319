using UnityEngine;

/// <summary>
/// Marks a Vector2 field as a min-max range limited to [min, max].
/// </summary>
public class Vector2RangeAttribute : PropertyAttribute
{
    public readonly float Min;
    public readonly float Max;

    public Vector2RangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
