/*
 * Settings menu that owns the list of providers. Show sets each provider up before showing; Save
 * saves each, then the preferences, then raises SettingsSaved; Revert reverts each. It can hand
 * off to a controls panel and return when that panel hides.
 */
using PolymindGames.UISystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI.Settings
{
    public class SettingsUI : UIStaticMenu<SettingsUI>
    {
        [SerializeField] private List<SettingProvider> m_Providers = new List<SettingProvider>();
        [SerializeField] private ControlsUI m_ControlsPanel;
        private UnityAction _onClosed;

        private void OnValidate()
        {
            // In the editor the list is rebuilt from child providers whenever the counts differ;
            // equal counts with different members are left as they are.
            var settings = GetComponentsInChildren<SettingProvider>();

            if(m_Providers.Count != settings.Length)
                m_Providers = new List<SettingProvider>(settings);
        }

        /// <summary>
        /// The callback stays on the instance and runs on each later Close until replaced; with no
        /// instance it is dropped.
        /// </summary>
        public static void ShowPanel(UnityAction onClosed)
        {
            if(Instance != null)
                Instance._onClosed = onClosed;

            ShowPanel();
        }

        public override void Show()
        {
            foreach (var provider in m_Providers)
                provider.Setup();

            base.Show();
        }

        public void Save()
        {
            foreach (var provider in m_Providers)
                provider.Save();

            MELRALIX.Game.Instance.Preferences.Save();
            MELRALIX.Game.Instance.Preferences.SettingsSaved?.Invoke();
        }

        public void Revert()
        {
            foreach (var provider in m_Providers)
                provider.Revert();
        }

        public void Close()
        {
            Hide();
            _onClosed?.Invoke();
        }

        public void OpenControlPanel()
        {
            m_Panel.Show(false);

            m_ControlsPanel.Show();
            m_ControlsPanel.Hidden += OnControlHidden;
        }

        private void OnControlHidden()
        {
            // Unsubscribes at once, so repeated openings of the controls panel don't stack
            // handlers.
            m_ControlsPanel.Hidden -= OnControlHidden;

            m_Panel.Show(true);
        }
    }
}
