using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path of straight segments through points given in the object's local space; distances are
/// measured along the path in world space and clamped to its ends.
/// </summary>
public class Guideway : MonoBehaviour
{
    [SerializeField] private List<Vector3> m_Points = new List<Vector3>();

    public float MaxDistance
    {
        get
        {
            float length = 0f;

            for (int i = 1; i < m_Points.Count; i++)
                length += Vector3.Distance(GetPoint(i - 1), GetPoint(i));

            return length;
        }
    }

    public Vector3 GetPointAtPercent(float percent)
    {
        return GetPointAtDistance(MaxDistance * Mathf.Clamp01(percent));
    }

    public Vector3 GetPointAtDistance(float distance)
    {
        if (m_Points.Count == 0)
            return transform.position;

        if (distance <= 0f || m_Points.Count == 1)
            return GetPoint(0);

        for (int i = 1; i < m_Points.Count; i++)
        {
            Vector3 from = GetPoint(i - 1);
            Vector3 to = GetPoint(i);
            float segment = Vector3.Distance(from, to);

            if (distance <= segment)
                return segment > 0f ? Vector3.Lerp(from, to, distance / segment) : to;

            distance -= segment;
        }

        return GetPoint(m_Points.Count - 1);
    }

    private Vector3 GetPoint(int index) => transform.TransformPoint(m_Points[index]);
}
