/*
 * Lists the available locales and picks one by its code. OnValueChanged selects each language as
 * it is picked. Save stores the locale code and applies it with SetGameLanguage, and Revert makes
 * that same call without changing the stored code.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Dalmelix.UI.Settings
{
    public class LanguageSettingProvider : GenericSettingProvider<Locale>
    {
        public override void Revert() => MELRALIX.Game.Instance.Preferences.SetGameLanguage();

        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Language = Value.Identifier.Code;
            MELRALIX.Game.Instance.Preferences.SetGameLanguage();
        }

        protected override string GetDisplayValue(Locale value) => value.LocaleName;

        protected override Locale GetValue()
        {
            string selectedLanguage = MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Language;

            // Blocks until the localization system has initialized, so the locale list is complete
            // when read; GetValues does the same.
            LocalizationSettings.InitializationOperation.WaitForCompletion();
            // A stored code that matches no available locale shows the selected one, as the game runs with it.
            return LocalizationSettings.AvailableLocales.Locales.Find(x => x.Identifier.Code == selectedLanguage) ?? LocalizationSettings.SelectedLocale;
        }

        protected override List<Locale> GetValues()
        {
            LocalizationSettings.InitializationOperation.WaitForCompletion();
            // Copies into a new list. GetValue returns an entry from the same locale list, so
            // Setup's IndexOf finds it.
            return LocalizationSettings.AvailableLocales.Locales.ToList();
        }

        protected override void OnValueChanged() => MELRALIX.Game.Instance.Preferences.SelectLanguage(Value.Identifier.Code);
    }
}
