/*
 * Toggle setting that reads and writes the player's streamer mode flag, and raises the
 * preferences' StreamerModeChanged event after each write so listeners can react.
 */
using MELRALIX;
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class StreamerModeSettingProvider : ToggleSettingProvider
    {
        protected override bool GetValue()
        {
            return Game.Instance.Preferences.PlayerData.Settings.StreamerMode;
        }

        protected override void SetValue(bool value)
        {
            Game.Instance.Preferences.PlayerData.Settings.StreamerMode = value;
            Game.Instance.Preferences.StreamerModeChanged?.Invoke();
        }
    }
}
