/*
 * Offers a fixed list of frame-rate limits. It shows -1 with the VSync label and any other limit
 * with the FPS label, passing the number as an argument. Save and Revert apply the limit through
 * SetScreenRefresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI.Settings
{
    public class FPSSettingProvider : GenericSettingProvider<int>
    {
        [SerializeField] private LocalizedString m_VSyncString;
        [SerializeField] private LocalizedString m_FpsString;

        /// <summary>
        /// Shared by all instances and returned as is by GetValues. A stored limit not in this list
        /// gives an index of -1 in Setup.
        /// </summary>
        private static List<int> s_Settings = new List<int>() { -1, 30, 60, 75, 90, 120, 144 };

        public override void Revert()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.FPSLimit = OriginalValue;
            MELRALIX.Game.Instance.Preferences.SetScreenRefresh();
        }

        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.FPSLimit = Value;
            MELRALIX.Game.Instance.Preferences.SetScreenRefresh();
        }

        protected override string GetDisplayValue(int value) =>
            value < 0 ? m_VSyncString.GetLocalizedString() : m_FpsString.GetLocalizedString(value);
        protected override int GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.FPSLimit;
        protected override List<int> GetValues() => s_Settings;
    }
}
