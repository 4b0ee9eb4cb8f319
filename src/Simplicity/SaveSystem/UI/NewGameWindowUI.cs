/*
 * New-game dialog. Setup turns the prologue toggle on and rebinds both buttons. Accept passes the
 * toggle's value to onAccept, and cancel calls onCancel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dalmelix.UI;

namespace Simplicity.SaveSystem.UI
{
    public class NewGameWindowUI : UIStaticMenu<NewGameWindowUI, NewGameWindowUI.Config>
    {
        // ===== CONFIG ===== //

        public class Config
        {
            public UnityAction<bool> onAccept;
            public UnityAction onCancel;
            
            public Config(UnityAction<bool> onAccept, UnityAction onCancel)
            {
                this.onAccept = onAccept;
                this.onCancel = onCancel;
            }
        }

        // ===== FIELDS ===== //

        [SerializeField] private Button _accept = null;
        [SerializeField] private Button _cancel = null;
        [SerializeField] private Toggle _playPrologue = null;

        
        // ===== METHODS ===== //

        protected override void Setup(Config config)
        {
            _accept.onClick.RemoveAllListeners();
            _cancel.onClick.RemoveAllListeners();

             // Reset on every Setup, so a choice from an earlier opening is not kept.
             _playPrologue.isOn = true;
             
            _accept.onClick.AddListener(() =>
            {
                // isOn is read at click time, so it reflects what the player left the toggle at.
                config.onAccept?.Invoke(_playPrologue.isOn);
            });

            _cancel.onClick.AddListener(() =>
            {
                config.onCancel?.Invoke();
            });
        }
    }
}
