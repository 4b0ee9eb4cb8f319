/*
 * Toggle that reads and writes the gameplay MouseInvert preference through ToggleSettingProvider's
 * GetValue and SetValue hooks.
 */
namespace Dalmelix.UI.Settings
{
    public class InvertMouseSettingProvider : ToggleSettingProvider
    {
        protected override bool GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseInvert;
        protected override void SetValue(bool value) => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseInvert = value;
    }
}
