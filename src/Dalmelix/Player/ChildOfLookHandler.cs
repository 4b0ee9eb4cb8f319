using UnityEngine;

namespace Dalmelix.Player
{
    /// <summary>
    /// Keeps a transform at its original local pose under the look, shifted by an offset that can be
    /// overridden while something is held.
    /// </summary>
    public class ChildOfLookHandler : MonoBehaviour
    {
        [SerializeField] private Transform m_Target;

        private Vector3 m_DefaultPosition;
        private Quaternion m_DefaultRotation;
        private Vector3 m_PositionOffset;
        private Vector3 m_RotationOffset;

        private Transform Target => m_Target != null ? m_Target : transform;

        private void Awake()
        {
            m_DefaultPosition = Target.localPosition;
            m_DefaultRotation = Target.localRotation;
        }

        public void OverrideOffset(Vector3 position, Vector3 rotation)
        {
            m_PositionOffset = position;
            m_RotationOffset = rotation;
        }

        public void ResetOffset()
        {
            m_PositionOffset = Vector3.zero;
            m_RotationOffset = Vector3.zero;
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            Target.localPosition = m_DefaultPosition + m_PositionOffset;
            Target.localRotation = m_DefaultRotation * Quaternion.Euler(m_RotationOffset);
        }
    }
}
