/*
 * Two-button dialog. Setup clears both buttons' listeners, then attaches the config's accept and
 * close callbacks. A button whose callback is null does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Dalmelix.UI;

namespace Simplicity.SaveSystem.UI
{
    public class ModalWindowUI : UIMenu<ModalWindowUI.Config>
    {
        // ===== CONFIG ===== //

        public class Config
        {
            public UnityAction OnAccept;
            public UnityAction OnClose;

            public Config(UnityAction onAccept, UnityAction onClose)
            {
                OnAccept = onAccept;
                OnClose = onClose;
            }
        }
        
        // ===== FIELDS ===== //

        [SerializeField] private Button _accept = null;
        [SerializeField] private Button _cancel = null;


        // ===== METHODS ===== //

        protected override void Setup(Config config)
        {
            // Clearing first stops a reused dialog from also firing callbacks from an earlier
            // Show.
            _accept.onClick.RemoveAllListeners();
            _cancel.onClick.RemoveAllListeners();

            if (config.OnAccept != null)
            {
                _accept.onClick.AddListener(config.OnAccept);
            }

            if (config.OnClose != null)
            {
                _cancel.onClick.AddListener(config.OnClose);
            }
        }
    }
}
