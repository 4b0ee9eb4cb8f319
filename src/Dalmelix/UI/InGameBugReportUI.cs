/*
 * Opens the bug report window in game and puts the input, UI context and cursor state back when it
 * closes. Show pushes an input context, a UI context, a cursor unlock and an escape callback. The
 * matching pops run in OnReportBugHidden, driven by the report's Hidden event, so every path that
 * hides the report undoes them. Subscription follows the component's enabled state.
 */
using MELRALIX.Core;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.SaveSystem;
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
    public class InGameBugReportUI : PlayerUIBehaviour
    {
        [SerializeField] private BugReportUI _bugReportUI;

        [SerializeField] private InputContextGroup m_InputContext;
        [SerializeField] private UIContextGroup m_UIContext;

        private void OnEnable()
        {
            _bugReportUI.Hidden += OnReportBugHidden;
        }

        private void OnDisable()
        {
            _bugReportUI.Hidden -= OnReportBugHidden;
        }

        public void Show()
        {
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(m_InputContext);
            PlayerUIManager.PushContext(m_UIContext);
            // Escape routes to Hide, which closes the report and so leads to the Hidden handler
            // that pops this same callback.
            InputManager.PushEscapeCallback(Hide);

            _bugReportUI.Show();
        }

        public void Hide()
        {
            _bugReportUI.Hide();
        }

        private void OnReportBugHidden()
        {
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopEscapeCallback(Hide);
            InputManager.PopContext(m_InputContext);
            PlayerUIManager.PopContext(m_UIContext);
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset. It fills the
        /// report reference from the same GameObject.
        /// </summary>
        private void Reset()
        {
            _bugReportUI = GetComponent<BugReportUI>();
        }
    }
}
