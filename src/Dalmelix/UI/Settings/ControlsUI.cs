/*
 * Shows a controls panel and lets a close input hide it. Depending on _useEscapeManager, it uses
 * either the input manager's escape callback stack or a performed callback on _closeInput.
 */
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dalmelix.UI.Settings
{
    public class ControlsUI : UIStaticMenu<ControlsUI>
    {
        [SerializeField] private bool _useEscapeManager = false;
        [SerializeField] private InputActionReference _closeInput = null;

        public override void Show()
        {
            base.Show();

            if (_useEscapeManager)
                InputManager.PushEscapeCallback(Hide);
            else
                InputHelper.RegisterPerformed(_closeInput, Hide);
        }

        public override void Hide()
        {
            if (!_useEscapeManager)       
                InputHelper.UnregisterPerfomed(_closeInput, Hide);
            
            base.Hide();
        }

        /// <summary>
        /// Adapts Hide to the input callback signature. Show and Hide pass this same method group,
        /// so the unregister call matches the register call.
        /// </summary>
        private void Hide(InputAction.CallbackContext ctx) => Hide();
    }
}
