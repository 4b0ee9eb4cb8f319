using UnityEngine;

namespace MELRALIX.Utilities
{
    /// <summary>
    /// A box placed in the scene: its size in the object's local space, moved, turned and scaled
    /// with the object.
    /// </summary>
    public class BoundsArea : MonoBehaviour
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public bool Contains(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            Vector3 half = m_Size * 0.5f;

            return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
        }
    }
}
