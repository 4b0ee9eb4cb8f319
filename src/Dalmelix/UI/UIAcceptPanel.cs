/*
 * Single-button menu: Show(config) stores the config, and a click on the confirm button runs its
 * OnConfirm callback, then hides the panel when AudioHide is set.
 */
using PolymindGames;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI
{
    public class UIAcceptPanel : UIMenu<UIAcceptPanel.Config>
    {
        [SerializeField] MELRALIX.UI.ExtendedButton _confirmButton;

        private Config _config;

        protected override void OnEnable()
        {
            base.OnEnable();

            // The click listener exists only while the object is enabled.
            _confirmButton.onClick.AddListener(OnConfirmClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _confirmButton.onClick.RemoveListener(OnConfirmClicked);
        }

        protected override void Setup(Config config)
        {
            _config = config;
        }

        private void OnConfirmClicked()
        {
            // Before any Show the config is the default struct, so OnConfirm is null and nothing
            // runs, and AudioHide false keeps the panel open.
            _config.OnConfirm?.Invoke();

            if(_config.AudioHide)
            {
                Hide();
            }
        }

        public struct Config
        {
            public UnityAction OnConfirm;

            public bool AudioHide;

            public Config(UnityAction onConfirm, bool audioHide)
            {
                OnConfirm = onConfirm;
                AudioHide = audioHide;
            }
        }
    }
}
