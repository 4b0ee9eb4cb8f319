/*
 * Toggle that reads and writes the gameplay HeadBouncing preference through
 * ToggleSettingProvider's GetValue and SetValue hooks.
 */
namespace Dalmelix.UI.Settings
{
    public class HeadBouncingSettingProvider : ToggleSettingProvider
    {
        protected override bool GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.HeadBouncing;
        protected override void SetValue(bool value) => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.HeadBouncing = value;
    }
}
