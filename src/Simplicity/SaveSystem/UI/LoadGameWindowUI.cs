/*
 * Load-game menu. Setup fills the saves list with every save from the save manager. Selecting a
 * save loads it, and removing one goes through a confirmation window. While the menu is open, the
 * close input hides it and calls the config's onClose. On remove, the list hides and the dialog
 * shows. Accepting clears the slot, brings the list back and rebuilds it from fresh data;
 * cancelling brings back the unchanged list.
 */
using System.Collections.Generic;
using MELRALIX;
using MELRALIX.Saving;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Dalmelix.UI;

namespace Simplicity.SaveSystem.UI
{
    public class LoadGameWindowUI : UIStaticMenu<LoadGameWindowUI, LoadGameWindowUI.Config>
    {
        // ===== CONFIG ===== //

        public class Config
        {
            public UnityAction onClose;

            public Config(UnityAction onClose)
            {
                this.onClose = onClose;
            }
        }
        
        // ===== FIELDS ===== //
        
        [SerializeField] private SavesListUI _savesListUI;
        [SerializeField] private ModalWindowUI _removeConfirmWindow;
        [SerializeField] private LocalizedControlUI _interactionUI;
        [SerializeField] private InteractionData _closeInteraction;

        private Config _config;

        // ===== UNITY MESSAGES ===== //

        private void Awake()
        {
            _interactionUI.Set(_closeInteraction.InputAction);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            // Unregisters the close handler as well, so it is not left attached after the object
            // is disabled.
            _closeInteraction.InputAction.UnregisterPerfomed(OnClosePressed);
        }
        
        // ===== METHODS ===== //
        
        protected override void Setup(Config config)
        {
            _config = config;
            // Registered on every Setup and unregistered on close, Hide and OnDisable.
            _closeInteraction.InputAction.RegisterPerformed(OnClosePressed);
            var saveData = GetSavesData();

            _savesListUI.Setup(saveData, OnLoadSave, RequestSaveRemove);
            _savesListUI.Show();
        }

        public override void Hide()
        {
            // Closes any open confirmation together with the window.
            _removeConfirmWindow.Hide();
            _closeInteraction.InputAction.UnregisterPerfomed(OnClosePressed);
            base.Hide();
        }

        private void OnClosePressed(InputAction.CallbackContext ctx)
        {
            _closeInteraction.InputAction.UnregisterPerfomed(OnClosePressed);
            Hide();
            _config?.onClose?.Invoke();
        }
        
        public void RequestSaveRemove(ISaveData saveData)
        {
            _savesListUI.Hide();

            // The accept callback captures this saveData, so confirming removes the slot that was
            // chosen.
            var config = new ModalWindowUI.Config(
                () => OnRemoveSave(saveData),
                OnRemoveCanceled);
            _removeConfirmWindow.Show(config);
        }
        
        private void OnRemoveCanceled()
        {
            _savesListUI.Show();
            _removeConfirmWindow.Hide();
        }

        public IEnumerable<ISaveData> GetSavesData()
        {
            return Game.Instance.SaveManager.SavesData;
        }

        public void OnLoadSave(ISaveData saveData)
        {
            // Only SaveSlotData entries are passed to the save manager; other ISaveData types are
            // ignored.
            if (saveData is SaveSlotData gameSaveData)
            {
                Game.Instance.SaveManager.Load(gameSaveData);
            }
        }
        
        public void OnRemoveSave(ISaveData saveData)
        {
            if (saveData is SaveSlotData gameSaveData)
            {
                // Only SaveSlotData entries are cleared, but the list is still restored and
                // rebuilt.
                Game.Instance.SaveManager.Clear(gameSaveData);
            }
            
            _savesListUI.Show();
            _removeConfirmWindow.Hide();
            
            // Read again after clearing so the rebuilt list reflects the removal.
            var savesData = GetSavesData();
            _savesListUI.Setup(savesData, OnLoadSave, RequestSaveRemove);
        }
    }
}
