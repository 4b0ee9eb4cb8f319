using UnityEngine;

namespace Dalmelix.UI
{
    /// <summary>
    /// Billboard: while enabled, turns its transform each LateUpdate to face the main camera.
    /// </summary>
    public class LookAtCamera : MonoBehaviour
    {
        private Camera m_Camera;

        private void LateUpdate()
        {
            if (m_Camera == null)
            {
                m_Camera = Camera.main;
                if (m_Camera == null)
                {
                    return;
                }
            }

            Vector3 direction = transform.position - m_Camera.transform.position;
            if (direction.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(direction, m_Camera.transform.up);
            }
        }
    }
}
