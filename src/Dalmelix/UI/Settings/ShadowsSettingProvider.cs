/*
 * Toggle that reads and writes the quality ShadowsEnabled preference through
 * ToggleSettingProvider's GetValue and SetValue hooks.
 */
namespace Dalmelix.UI.Settings
{
    public class ShadowsSettingProvider : ToggleSettingProvider
    {
        protected override bool GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.ShadowsEnabled;
        protected override void SetValue(bool value) => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.ShadowsEnabled = value;
    }
}
