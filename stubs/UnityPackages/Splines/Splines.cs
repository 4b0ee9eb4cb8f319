// Stand-in for the Unity Splines package: a spline is the polyline through its knots, evaluated by normalised length.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;

        public BezierKnot(float3 position)
        {
            Position = position;
        }
    }

    [Serializable]
    public class Spline
    {
        [SerializeField] private List<BezierKnot> m_Knots = new List<BezierKnot>();

        // Local point at fraction t of the length, and the derivative there (direction times length).
        internal (Vector3 position, Vector3 tangent) Evaluate(float t)
        {
            if (m_Knots.Count == 0) return (Vector3.zero, Vector3.forward);
            if (m_Knots.Count == 1) return (m_Knots[0].Position, Vector3.forward);
            float total = 0f;
            for (int i = 1; i < m_Knots.Count; i++) total += Vector3.Distance(m_Knots[i - 1].Position, m_Knots[i].Position);
            float target = Mathf.Clamp01(t) * total;
            for (int i = 1; i < m_Knots.Count; i++)
            {
                Vector3 a = m_Knots[i - 1].Position, b = m_Knots[i].Position;
                float length = Vector3.Distance(a, b);
                if (target <= length || i == m_Knots.Count - 1)
                {
                    Vector3 dir = length > 0f ? (b - a) / length : Vector3.forward;
                    return (a + dir * Mathf.Min(target, length), dir * total);
                }
                target -= length;
            }
            return (m_Knots[m_Knots.Count - 1].Position, Vector3.forward);
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] private List<Spline> m_Splines = new List<Spline> { new Spline() };

        public float3 EvaluatePosition(float t) => EvaluatePosition(0, t);

        public float3 EvaluatePosition(int splineIndex, float t) => transform.TransformPoint(m_Splines[splineIndex].Evaluate(t).position);

        public float3 EvaluateTangent(float t) => transform.TransformVector(m_Splines[0].Evaluate(t).tangent);

        // Knots carry no rotation here, so the up vector is the container's.
        public float3 EvaluateUpVector(float t) => transform.up;
    }
}
