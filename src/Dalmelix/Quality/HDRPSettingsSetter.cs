/*
 * Turns HDRP volumetrics on or off for one camera per quality level, enabling them only when both
 * the global VolumetricsAvailable flag and the configuration allow it.
 */
using MELRALIX.Progress;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using static MELRALIX.Game;

namespace Dalmelix.Quality
{
    public class HDRPSettingsSetter : BaseQualitySetter
    {
        [SerializeField] private HDAdditionalCameraData _cameraData;
        
        public override void SetQualityLevel(QualityLevel level, AdditionalQualityConfiguration.QualityConfiguration configuration)
        {
            if (!_cameraData) return;
            // FrameSettings is a struct, so it is copied, edited and assigned back;
            // customRenderingSettings must be true for the camera to use the custom frame
            // settings.
            var settings = _cameraData.renderingPathCustomFrameSettings;
            bool volumetricsSupported = VolumetricsAvailable;
            settings.SetEnabled(FrameSettingsField.Volumetrics, volumetricsSupported && configuration.VolumetricsEnabled);
            _cameraData.renderingPathCustomFrameSettings = settings;
            _cameraData.customRenderingSettings = true;
        }
    }
}
