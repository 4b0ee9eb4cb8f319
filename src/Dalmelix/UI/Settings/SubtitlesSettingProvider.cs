/*
 * Toggle setting bound to the gameplay subtitles flag in the player's preferences; writes change
 * only the stored value and raise no event.
 */
using MELRALIX;
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class SubtitlesSettingProvider : ToggleSettingProvider
    {
        protected override bool GetValue()
        {
            return Game.Instance.Preferences.PlayerData.Settings.Gameplay.Subtitles;
        }

        protected override void SetValue(bool value)
        {
            Game.Instance.Preferences.PlayerData.Settings.Gameplay.Subtitles = value;
        }
    }
}
