/*
 * Holds a position and rotation offset set in the Inspector and exposes them read-only; it does
 * nothing on its own.
 */
using UnityEngine;

public class HoldablePositionOverrider : MonoBehaviour
{
    [SerializeField] private Vector3 m_PositionOffset;
    [SerializeField] private Vector3 m_RotationOffset;

    public Vector3 PositionOffset => m_PositionOffset;
    public Vector3 RotationOffset => m_RotationOffset;
}
