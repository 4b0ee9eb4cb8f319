/*
 * Maps a slider position to an integer field of view within _range. Save and Revert write the
 * value to the screen settings, and they and every slider change invoke FOVChanged.
 */
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class FieldOfViewSettingProvider : SliderValueSettingProvider<int>
    {
        [SerializeField] private Vector2Int _range = new Vector2Int(50, 120);

        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.FieldOfView = Value;
            MELRALIX.Game.Instance.Preferences.FOVChanged?.Invoke();
        }

        public override void Revert()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.FieldOfView = OriginalValue;
            MELRALIX.Game.Instance.Preferences.FOVChanged?.Invoke();
        }

        protected override int GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.FieldOfView;       
        /// <summary>
        /// With the default range 50–120, t = 0.5 gives 85, and EvaluateProgress(85) gives 0.5
        /// back.
        /// </summary>
        protected override int EvaluateValue(float t) => Mathf.RoundToInt(Mathf.Lerp(_range.x, _range.y, t));
        protected override float EvaluateProgress(int value) => Mathf.InverseLerp(_range.x, _range.y, value);
        protected override void OnValueChanged() => MELRALIX.Game.Instance.Preferences.FOVChanged?.Invoke();
    }
}
