/*
 * Orbits a camera transform around its parent's origin, using two view angles driven by look
 * input. After a period without input, it eases the stored angles back to a default. MoveView adds
 * the input, clamps the angles and places the transform, while ResetView snaps to the default.
 * Update runs only while the behaviour is active and changes only the stored angles.
 */
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class SphereDrivingCameraBehaviour : BaseDrivingCameraBehaviour
    {
        #region Variables

        [SerializeField, Tooltip("Transform to rotate Up & Down.")]
        private Transform m_Transform;
        
        [SerializeField, Tooltip("Vertical look limits (in angles).")] 
        private Vector2 m_LookLimitsX = new Vector2(-60, 90);
        [SerializeField, Tooltip("Vertical look limits (in angles).")] 
        private Vector2 m_LookLimitsY = new Vector2(-60, 90);
        [SerializeField, Tooltip("The left & right rotation will be inverted, if checked.")] 
        private bool m_InvertX;
        [SerializeField, Tooltip("The up & down rotation will be inverted, if checked.")] 
        private bool m_InvertY;
        [SerializeField]
        private float m_Radius = 10f;
        [SerializeField]
        private Vector2 m_DefaultCameraRotation = new (30, -90);
        [SerializeField]
        private float m_ReturnDelay = 3;
        [SerializeField]
        private float m_ReturnSpeed = 45;
        
        [SerializeField, Range(0.1f, 10), Tooltip("Rotation Speed.")]
        private float m_Sensitivity = 1.5f;

        private Vector2 m_ViewAngle = Vector2.zero;
        private float m_LastViewUpdate;

        #endregion
        
        public override void ResetView()
        {
            SetAngle(m_DefaultCameraRotation);
            SetPosition(m_ViewAngle, m_Radius);
        }
        
        public override void MoveView(Vector2 lookInput)
        {
            m_ViewAngle.x += lookInput.x * m_Sensitivity * (m_InvertX ? -1 : 1);
            m_ViewAngle.y += lookInput.y * m_Sensitivity * (m_InvertY ? -1 : 1);

            SetAngle(m_ViewAngle);
            SetPosition(m_ViewAngle, m_Radius);

            // Only input above 0.1 squared magnitude counts as interaction, so slight input does
            // not delay the return.
            if (lookInput.sqrMagnitude > 0.1f)
            {
                m_LastViewUpdate = Time.time;
            } 
        }

        public void SetAngle(Vector2 angle)
        {
            m_ViewAngle.x = ClampAngle(angle.x, m_LookLimitsX.x, m_LookLimitsX.y);
            m_ViewAngle.y = ClampAngle(angle.y, m_LookLimitsY.x, m_LookLimitsY.y);
        }
        
        public void SetPosition(Vector2 angle, float radius)
        {
            // x picks the direction on the horizontal unit circle and sin(y) gives the height. For
            // example, angle (0, 0) with radius 10 gives offset (10, 0, 0), and the look rotation
            // of the negated offset aims back at the origin.
            Vector2 phiTheta = angle * Mathf.Deg2Rad;

            float phiCosSin = Mathf.Cos(phiTheta.x);
            float phiSinSin = Mathf.Sin(phiTheta.x);
            float thetaCosSin = Mathf.Sin(phiTheta.y);

            float realRadius = 1f;
            float x = realRadius * phiCosSin;
            float z = realRadius * phiSinSin;

            Vector3 offset = new Vector3(x, thetaCosSin, z) * radius;

            m_Transform.localPosition = offset;
            m_Transform.localRotation = Quaternion.LookRotation(-offset, Vector3.up);
        }
        
        #region Calculations

        private static float ClampAngle(float angle, float min, float max) 
        {
            // Wraps only once before clamping to the limits: 370 becomes 10, and -400 becomes -40.
            if (angle > 360f)
            {
                angle -= 360f;
            }
            else if (angle < -360f)
            {
                angle += 360f;
            }

            return Mathf.Clamp(angle, min, max);
        }

        #endregion

        private void Update()
        {
            if (IsActive == false)
            {
                return;
            }
            
            if (Mathf.Abs(Time.time - m_LastViewUpdate) >= m_ReturnDelay)
            {
                // Moves each angle toward the default by at most ReturnSpeed times deltaTime
                // degrees; at 45 per second and 60 fps that is 0.75 per frame. The transform
                // follows on the next SetPosition call.
                m_ViewAngle = new Vector2(
                    Mathf.MoveTowardsAngle(m_ViewAngle.x, m_DefaultCameraRotation.x, m_ReturnSpeed * Time.deltaTime), 
                    Mathf.MoveTowardsAngle(m_ViewAngle.y, m_DefaultCameraRotation.y, m_ReturnSpeed * Time.deltaTime));
            }
        }
    }
}
