/*
 * Edits render distance within the range from the game database settings, in steps of the
 * inherited m_Step. Each step writes the value and invokes RenderDistanceChanged, as do Save and
 * Revert.
 */
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class RenderDistanceSettingProvider : SliderSettingProvider
    {
        protected override Vector2 ValueRange => MELRALIX.Game.Instance.Database.Settings.RenderDistanceRange;
        protected override float ValueSource => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.RenderDistance;

        public override void Revert()
        {
            // Resets the view to the original first, then writes that value back and announces it,
            // so live step changes are undone.
            base.Revert();
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.RenderDistance = OriginalValue;
            MELRALIX.Game.Instance.Preferences.RenderDistanceChanged?.Invoke();
        }

        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.RenderDistance = Value;
            MELRALIX.Game.Instance.Preferences.RenderDistanceChanged?.Invoke();
        }

        protected override void OnValueChanged()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.RenderDistance = Value;
            MELRALIX.Game.Instance.Preferences.RenderDistanceChanged?.Invoke();
        }
    }
}
