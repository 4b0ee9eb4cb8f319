// Stand-in for the Cinemachine 2 package: virtual cameras by priority and a brain that puts its camera where the live one is.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
    }

    [System.Serializable]
    public struct LensSettings
    {
        public float FarClipPlane;
    }

    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        [SerializeField] private int m_Priority = 10;
        public LensSettings m_Lens = new LensSettings { FarClipPlane = 5000f };

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public GameObject VirtualCameraGameObject => this ? gameObject : null;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        // The enabled virtual camera with the highest priority (on a tie, the one created last); the brain's camera follows it.
        public ICinemachineCamera ActiveVirtualCamera =>
            FindObjectsByType<CinemachineVirtualCamera>(FindObjectsSortMode.InstanceID)
                .Where(c => c.isActiveAndEnabled)
                .OrderByDescending(c => c.Priority)
                .ThenByDescending(c => c.GetInstanceID())
                .FirstOrDefault();

        private void LateUpdate()
        {
            if (ActiveVirtualCamera is CinemachineVirtualCamera live)
            {
                transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
            }
        }
    }

    public sealed class CinemachineCore
    {
        public static CinemachineCore Instance { get; } = new CinemachineCore();

        public CinemachineBrain GetActiveBrain(int index)
        {
            CinemachineBrain[] brains = FindBrains();
            return index >= 0 && index < brains.Length ? brains[index] : null;
        }

        private static CinemachineBrain[] FindBrains() =>
            Object.FindObjectsByType<CinemachineBrain>(FindObjectsSortMode.InstanceID).Where(b => b.isActiveAndEnabled).ToArray();
    }
}
