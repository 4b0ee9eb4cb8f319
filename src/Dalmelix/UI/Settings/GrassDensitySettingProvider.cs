/*
 * Edits grass density on a 0–1 range (Vector2.up is (0, 1)). Each step writes the value to the
 * quality settings and invokes GrassDensityChanged, as do Save and Revert.
 */
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class GrassDensitySettingProvider : SliderSettingProvider
    {
        protected override Vector2 ValueRange => Vector2.up;
        protected override float ValueSource => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.GrassDensity;

        public override void Revert()
        {
            // base.Revert resets Value to the original first. The original is then written back
            // and announced, undoing the live changes made by OnValueChanged.
            base.Revert();
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.GrassDensity = OriginalValue;
            MELRALIX.Game.Instance.Preferences.GrassDensityChanged?.Invoke();
        }

        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.GrassDensity = Value;
            MELRALIX.Game.Instance.Preferences.GrassDensityChanged?.Invoke();
        }

        protected override void OnValueChanged()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.GrassDensity = Value;
            MELRALIX.Game.Instance.Preferences.GrassDensityChanged?.Invoke();
        }
    }
}
