/*
 * Maps a slider position linearly into _range and shows it with two decimals; with the default
 * 0.1–2.0, the middle gives 1.05. Save and Revert only write the stored value, and dragging
 * applies nothing.
 */
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class MouseSensitivitySettingProvider : SliderValueSettingProvider<float>
    {
        [SerializeField] private Vector2 _range = new Vector2(0.1f, 2.0f);

        public override void Save() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseSensitivity = Value;
        public override void Revert() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseSensitivity = OriginalValue;
        protected override float GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseSensitivity;
        protected override float EvaluateValue(float t) => Mathf.Lerp(_range.x, _range.y, t);
        protected override float EvaluateProgress(float value) => Mathf.InverseLerp(_range.x, _range.y, value);
        protected override string GetDisplayValue(float value) => value.ToString("f2");
    }
}
