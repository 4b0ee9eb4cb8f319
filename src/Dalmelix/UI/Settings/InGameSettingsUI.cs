/*
 * Opens the settings menu during play by unlocking the cursor and pushing an input context, a UI
 * context and an escape callback. When SettingsUI raises Hidden, each of these is removed again.
 * Hide saves before hiding, so closing through it keeps the changes.
 */
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.UI.Settings
{
    public class InGameSettingsUI : PlayerUIBehaviour
    {
        [FormerlySerializedAs("_settingsUIStatic")]
        [SerializeField] private SettingsUI _settingsUI;
        [SerializeField] private InputContextGroup m_InputContext;
        [SerializeField] private UIContextGroup m_UIContext;

        private void OnEnable()
        {
            _settingsUI.Hidden += OnSettingsHidden;
        }

        private void OnDisable()
        {
            _settingsUI.Hidden -= OnSettingsHidden;
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; it fills the field
        /// from a SettingsUI on the same object.
        /// </summary>
        private void Reset() => _settingsUI = GetComponent<SettingsUI>();

        public void Show()
        {
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(m_InputContext);
            PlayerUIManager.PushContext(m_UIContext);

            InputManager.PushEscapeCallback(Hide);
            _settingsUI.Show();
        }

        public void Hide()
        {
            _settingsUI.Save();
            _settingsUI.Hide();
        }

        private void OnSettingsHidden()
        {
            CursorLocker.RemoveCursorUnlocker(this);

            InputManager.PopEscapeCallback(Hide);
            InputManager.PopContext(m_InputContext);
            PlayerUIManager.PopContext(m_UIContext);
        }
    }
}
