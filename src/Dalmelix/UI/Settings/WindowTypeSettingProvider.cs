/*
 * Window mode setting offering windowed, borderless full screen window and exclusive full screen.
 * Each change is written to the screen settings and applied at once through SetScreenResolution.
 * Save reapplies the current choice, and Revert restores and reapplies the original mode.
 */
using MELRALIX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI.Settings
{
    public class WindowTypeSettingProvider : GenericSettingProvider<FullScreenMode>
    {
        [SerializeField] private List<FullScreenModeLocalizationBinding> _displayNames = new();

        public override void Save()
        {
            Game.Instance.Preferences.PlayerData.Settings.Screen.FullScreenMode = Value;
            Game.Instance.Preferences.SetScreenResolution();
        }

        public override void Revert()
        {
            Game.Instance.Preferences.PlayerData.Settings.Screen.FullScreenMode = OriginalValue;
            Game.Instance.Preferences.SetScreenResolution();
        }

        protected override FullScreenMode GetValue()
        {
            return Game.Instance.Preferences.PlayerData.Settings.Screen.FullScreenMode;
        }

        protected override List<FullScreenMode> GetValues()
        {
            return new List<FullScreenMode>()
            {
                FullScreenMode.Windowed,
                FullScreenMode.FullScreenWindow,
                FullScreenMode.ExclusiveFullScreen
            };
        }

        protected override string GetDisplayValue(FullScreenMode value)
        {
            // Uses the first binding for the mode; if there is none, the enum name, such as
            // ExclusiveFullScreen, is shown unlocalized.
            FullScreenModeLocalizationBinding binding = _displayNames.Find(x => x.Value == value);
            if (binding == null)
                return value.ToString();
            return binding.DisplayName.GetLocalizedString();
        }

        protected override void OnValueChanged()
        {
            Game.Instance.Preferences.PlayerData.Settings.Screen.FullScreenMode = Value;
            Game.Instance.Preferences.SetScreenResolution();
        }

        /// <summary>
        /// Pairs a mode with its localized label so the list can be edited in the inspector.
        /// </summary>
        [System.Serializable]
        protected class FullScreenModeLocalizationBinding
        {
            public FullScreenMode Value;
            public LocalizedString DisplayName;
        }
    }
}
