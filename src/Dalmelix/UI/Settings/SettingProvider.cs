/*
 * Contract for one settings row driven by SettingsUI: Setup when the menu shows, then Save or
 * Revert. While enabled, a row redraws its view on each locale change, so overrides of OnEnable
 * and OnDisable must call the base.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Dalmelix.UI.Settings
{
    public abstract class SettingProvider : MonoBehaviour
    {
        public abstract void Setup();
        public abstract void Save();
        public abstract void Revert();
        public abstract void NextValue();
        public abstract void PreviousValue();

        protected virtual void OnEnable() => LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        protected virtual void OnDisable() => LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        private void OnLocaleChanged(UnityEngine.Localization.Locale locale) => UpdateView();


        protected abstract void UpdateView();
    }
}
