/*
 * Applies per-quality shadow type, shadow resolution, contact-shadow level and lens flare to one
 * HDRP light. Shadows are also gated by the player's ShadowsEnabled preference. When preferences
 * are saved, only the shadow type is re-applied from the stored ActiveQualityConfiguration, so
 * toggling that preference takes effect without a quality change.
 */
using MELRALIX.Progress;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using static MELRALIX.Game;

namespace Dalmelix.Quality
{
    public class LightQualitySetter : BaseQualitySetter
    {
        [SerializeField] private Light _light;
        [SerializeField] private UnityEngine.Rendering.LensFlareComponentSRP _lensFlare;
        [SerializeField] private HDAdditionalLightData _lightData;

        private bool ShadowsEnabled => Instance.Preferences.PlayerData.Settings.Quality.ShadowsEnabled;

        protected override void OnEnable()
        {
            base.OnEnable();
            Instance.Preferences.SettingsSaved += OnSettingsSaved;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Instance.Preferences.SettingsSaved -= OnSettingsSaved;
        }

        private void Reset()
        {
            _light = GetComponent<Light>();
            _lightData = GetComponent<HDAdditionalLightData>();
        }

        public override void SetQualityLevel(QualityLevel level, AdditionalQualityConfiguration.QualityConfiguration configuration)
        {
            _light.shadows = ShadowsEnabled ? configuration.ShadowsType : LightShadows.None;
            // The integer value of the LightShadowResolution entry is written as the light's
            // shadow resolution level index.
            _lightData.shadowResolution.level = (int)configuration.ShadowResolution;
            _lightData.useContactShadow.level = configuration.ContactShadowsLevel;

            // Lens flare is optional; without one, only the shadow settings change.
            if (_lensFlare)
            {
                _lensFlare.enabled = configuration.LensFlareEnabled;
            }
        }

        private void OnSettingsSaved()
        {
            if (ActiveQualityConfiguration != null)
            {
                _light.shadows = ShadowsEnabled ? ActiveQualityConfiguration.ShadowsType : LightShadows.None;
            }
        }
    }
}
