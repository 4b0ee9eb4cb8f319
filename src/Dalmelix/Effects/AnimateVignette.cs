/*
 * Drives the Vignette override of a Volume found in the scene from public fields that other code
 * or animation can set at runtime. Awake fills those fields and a private snapshot from the
 * profile's current values. Update pushes the fields into the profile every frame. OnDisable
 * writes the snapshot back, so the profile does not keep the animated look after this component is
 * disabled.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Dalmelix.Effects
{
    public class AnimateVignette : MonoBehaviour
    {
        private Volume m_Volume;
        private Vignette m_Vignette;

        /// <summary>
        /// These are not serialized, so their starting values come from Awake at runtime rather
        /// than from the inspector.
        /// </summary>
        [NonSerialized] public Color Color;
        [NonSerialized] public float Intensity;
        [NonSerialized] public float Smoothness;
        [NonSerialized] public float Roundness;
        /// <summary>
        /// Unlike the values above, these two flags are not filled in Awake, so until something
        /// sets them they are false and Update writes false to both override states.
        /// </summary>
        [NonSerialized] public bool EnableSmoothness;
        [NonSerialized] public bool EnableRoundness;

        private Color m_OriginalColor;
        private float m_OriginalIntensity;
        private float m_OriginalSmoothness;
        private float m_OriginalRoundness;
        private bool m_OriginalEnableSmoothness;
        private bool m_OriginalEnableRoundness;

        private void Awake()
        {
            m_Volume = FindAnyObjectByType<Volume>();
            // TryGet leaves m_Vignette null when the profile has no Vignette override, and then
            // both Update and OnDisable do nothing.
            m_Volume.profile.TryGet(out m_Vignette);
            
            if(m_Vignette != null)
            {
                m_OriginalColor = Color = m_Vignette.color.value;
                m_OriginalIntensity = Intensity = m_Vignette.intensity.value;
                m_OriginalSmoothness = Smoothness = m_Vignette.smoothness.value;
                m_OriginalRoundness = Roundness = m_Vignette.roundness.value;
                m_OriginalEnableSmoothness = m_Vignette.smoothness.overrideState;
                m_OriginalEnableRoundness = m_Vignette.roundness.overrideState;
            }
        }

        private void Update()
        {
            if (m_Vignette == null)
                return;

            // Because this runs every frame, any other change to this Vignette's values is
            // overwritten while the component is enabled.
            m_Vignette.color.value = Color;
            m_Vignette.intensity.value = Intensity;
            m_Vignette.smoothness.value = Smoothness;
            m_Vignette.roundness.value = Roundness;

            m_Vignette.smoothness.overrideState = EnableSmoothness;
            m_Vignette.roundness.overrideState = EnableRoundness;
        }

        private void OnDisable()
        {
            if (m_Volume != null && m_Vignette != null)
            {
                m_Vignette.color.value = m_OriginalColor;
                m_Vignette.intensity.value = m_OriginalIntensity;
                m_Vignette.smoothness.value = m_OriginalSmoothness;
                m_Vignette.roundness.value = m_OriginalRoundness;
                m_Vignette.smoothness.overrideState = m_OriginalEnableSmoothness;
                m_Vignette.roundness.overrideState = m_OriginalEnableRoundness;
            }
        }
    }
}
