// Stand-in for Unity's cameras, lights and scene-wide render objects (engine): plain state and camera projection maths.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public enum LightShadowResolution
    {
        FromQualitySettings = -1,
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    public partial class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;


        // The enabled camera tagged "MainCamera" that was created first.
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID)
            .FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        // Pixels from the bottom-left corner; z is the distance in front of the camera (negative behind it).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float z = local.z;
            float tanHalf = (float)Math.Tan(m_FieldOfView * 0.5f * Math.PI / 180.0);
            float depth = Math.Abs(z) < 1e-6f ? 1e-6f : z;
            // The aspect comes from the whole screen, and the camera's viewport rect and target
            // texture play no part, unlike Unity, which maps into the camera's pixel rect.
            float aspect = (float)Screen.width / Math.Max(1, Screen.height);
            float nx = local.x / (depth * tanHalf * aspect);
            float ny = local.y / (depth * tanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, z);
        }
    }

    public partial class Light : Behaviour
    {
        [SerializeField] private LightShadows m_Shadows = LightShadows.Soft;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private Color m_Color = Color.white;

        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public static class DynamicGI
    {
        // There is no lighting to recompute.
        public static void UpdateEnvironment()
        {
        }
    }

    public class WindZone : Component
    {
        [SerializeField] private float m_WindMain = 1f;
        [SerializeField] private float m_WindTurbulence = 1f;
        [SerializeField] private float m_WindPulseMagnitude = 0.5f;
        [SerializeField] private float m_WindPulseFrequency = 0.01f;

        public float windMain { get => m_WindMain; set => m_WindMain = value; }
        public float windTurbulence { get => m_WindTurbulence; set => m_WindTurbulence = value; }
        public float windPulseMagnitude { get => m_WindPulseMagnitude; set => m_WindPulseMagnitude = value; }
        public float windPulseFrequency { get => m_WindPulseFrequency; set => m_WindPulseFrequency = value; }
    }

    public class Terrain : Behaviour
    {
        [SerializeField] private float m_DetailObjectDensity = 1f;
        [SerializeField] private bool m_DrawTreesAndFoliage = true;
        [SerializeField] private bool m_DrawHeightmap = true;

        public float detailObjectDensity { get => m_DetailObjectDensity; set => m_DetailObjectDensity = value; }
        public bool drawTreesAndFoliage { get => m_DrawTreesAndFoliage; set => m_DrawTreesAndFoliage = value; }
        public bool drawHeightmap { get => m_DrawHeightmap; set => m_DrawHeightmap = value; }
    }

    // Editor-only drawing: keeps its colour and matrix, draws nothing.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }

        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }
    }
}
