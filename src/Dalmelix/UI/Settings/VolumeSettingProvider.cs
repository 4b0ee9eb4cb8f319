/*
 * Volume slider for one mixer channel, Global unless set in the inspector, over a 0 to 1 range.
 * Moving the slider applies the volume to the audio controller immediately without storing it.
 * Save stores and applies the current value, and Revert stores and reapplies the original so a
 * previewed volume does not persist.
 */
using MELRALIX.Audio;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class VolumeSettingProvider : SliderSettingProvider
    {
        [SerializeField] private MixerChannel _mixer = MixerChannel.Global;
        protected override Vector2 ValueRange => Vector2.up;
        protected override float ValueSource => Game.Instance.Preferences.PlayerData.Settings.Audio[_mixer];

        public override void Revert()
        {
            base.Revert();
            Game.Instance.Preferences.PlayerData.Settings.Audio[_mixer] = OriginalValue;
            Game.Instance.AudioController.SetVolume(_mixer, OriginalValue);
        }

        public override void Save()
        {
            Game.Instance.Preferences.PlayerData.Settings.Audio[_mixer] = Value;
            Game.Instance.AudioController.SetVolume(_mixer, Value);
        }

        protected override void OnValueChanged()
        {
            Game.Instance.AudioController.SetVolume(_mixer, Value);
        }
    }
}
