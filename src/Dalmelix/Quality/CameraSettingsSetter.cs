/*
 * Keeps a Cinemachine virtual camera's far clip plane equal to the player's render-distance
 * preference. It applies the value once on Start and again each time the preferences raise
 * RenderDistanceChanged while the component is enabled.
 */
using Cinemachine;
using MELRALIX.Progress;
using UnityEngine;
using static MELRALIX.Game;

namespace Dalmelix.Quality
{
    public class CameraSettingsSetter : MonoBehaviour
    {
        [SerializeField] private CinemachineVirtualCamera _camera;

        private float RenderDistance => Instance.Preferences.PlayerData.Settings.Quality.RenderDistance;

        private void OnEnable()
        {
            Instance.Preferences.RenderDistanceChanged += UpdateCamera;
        }

        private void OnDisable()
        {
            Instance.Preferences.RenderDistanceChanged -= UpdateCamera;
        }

        private void Start()
        {
            UpdateCamera();
        }

        private void UpdateCamera()
        {
            if (!_camera)
                return;

            _camera.m_Lens.FarClipPlane = RenderDistance;
        }

        /// <summary>
        /// Editor callback that fills the camera reference from the same GameObject when the
        /// component is added or reset.
        /// </summary>
        private void Reset()
        {
            _camera = GetComponent<CinemachineVirtualCamera>();
        }
    }
}
