/*
 * Two-button confirm and cancel menu built on UIMenu<Config>. Show(config) stores the callbacks,
 * and each button runs its own callback, then hides the panel if AutoHide was set. Button
 * listeners are added on enable and removed on disable.
 */
using PolymindGames;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI
{
    public class UIConfirmPanel : UIMenu<UIConfirmPanel.Config>
    {
        [SerializeField] MELRALIX.UI.ExtendedButton _confirmButton;
        [SerializeField] MELRALIX.UI.ExtendedButton _cancelButton;

        private Config _config;

        protected override void OnEnable()
        {
            base.OnEnable();

            _confirmButton.onClick.AddListener(OnConfirmClicked);
            _cancelButton.onClick.AddListener(OnCancelClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _confirmButton.onClick.RemoveListener(OnConfirmClicked);
            _cancelButton.onClick.RemoveListener(OnCancelClicked);
        }

        private void OnConfirmClicked()
        {
            // The callback runs before Hide, so it still sees the panel active.
            _config.OnConfirm?.Invoke();

            if (_config.AutoHide)
                Hide();
        }

        private void OnCancelClicked()
        {
            _config.OnCancel?.Invoke();

            if (_config.AutoHide)
                Hide();
        }

        protected override void Setup(Config config)
        {
            _config = config;
        }

        public struct Config
        {
            public UnityAction OnConfirm;
            public UnityAction OnCancel;
            public bool AutoHide;

            /// <summary>
            /// AutoHide defaults to false, which leaves closing the panel to the caller; either
            /// callback may be null.
            /// </summary>
            public Config(UnityAction onConfirm, UnityAction onCancel, bool autoHide = false)
            {
                OnConfirm = onConfirm;
                OnCancel = onCancel;
                AutoHide = autoHide;
            }
        }
    }
}
