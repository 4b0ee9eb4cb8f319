// Stand-in for Unity's render-pipeline core and HDRP packages: volumes, their profiles and components, camera and light extras as plain state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [SerializeField] private VolumeProfile m_Profile;
        [SerializeField] private bool m_IsGlobal = true;
        [SerializeField] private float m_Weight = 1f;

        public bool isGlobal { get => m_IsGlobal; set => m_IsGlobal = value; }
        public float weight { get => m_Weight; set => m_Weight = value; }
        /// <summary>
        /// Unity's profile getter returns a per-volume copy of the shared profile. Here the stored
        /// profile itself is returned, or, when none is set, a new empty one is made and kept.
        /// </summary>
        public VolumeProfile profile { get => m_Profile ? m_Profile : m_Profile = ScriptableObject.CreateInstance<VolumeProfile>(); set => m_Profile = value; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Subclasses of T also match here, while Unity's TryGet takes only a component whose type
        /// is exactly T.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] private bool m_OverrideState;
        [SerializeField] private T m_Value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => base.value; set => base.value = Math.Clamp(value, min, max); }
    }

    public class LensFlareComponentSRP : MonoBehaviour
    {
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum FrameSettingsField
    {
        Volumetrics = 28
    }

    public struct FrameSettings
    {
        private ulong m_Bits;

        public bool IsEnabled(FrameSettingsField field) => (m_Bits & (1UL << (int)field)) != 0;

        public void SetEnabled(FrameSettingsField field, bool value)
        {
            if (value) m_Bits |= 1UL << (int)field;
            else m_Bits &= ~(1UL << (int)field);
        }
    }

    [Serializable]
    public class ScalableSettingValue
    {
        public int level;
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public bool customRenderingSettings;
        public FrameSettings renderingPathCustomFrameSettings;
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        public ScalableSettingValue shadowResolution = new ScalableSettingValue();
        public ScalableSettingValue useContactShadow = new ScalableSettingValue();
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public Camera targetCamera;
    }

    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public ClampedFloatParameter roundness = new ClampedFloatParameter(1f, 0f, 1f);
    }

    public sealed class CloudLayer : VolumeComponent
    {
    }
}
