/*
 * Save-game menu that lists only saves that are neither autosaves nor quicksaves. Choosing a slot
 * that already has data opens an overwrite confirmation, while an empty slot is saved at once.
 * Removal asks for confirmation, clears the slot and rebuilds the list. The list is also rebuilt
 * whenever the save manager reports a completed save while the menu is active. The close input
 * hides the menu and both dialogs, then calls the config's onClose.
 */
using System.Collections.Generic;
using System.Linq;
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
    public class SaveGameWindowUI : UIStaticMenu<SaveGameWindowUI, SaveGameWindowUI.Config>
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
        [SerializeField] private ModalWindowUI _overrideSaveWindow;
        [SerializeField] private ModalWindowUI _removeConfirmWindow;
        [SerializeField] private LocalizedControlUI _interactionUI;
        [SerializeField] private InteractionData _closeInteraction;

        private Config _config;

        // ===== UNITY MESSAGES ===== //

        private void Awake()
        {
            _interactionUI.Set(_closeInteraction.InputAction);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed while enabled so the list refreshes after a save finishes, including a
            // save started from this menu.
            Game.Instance.SaveManager.SaveCompleted += OnSaveCompleted;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Game.Instance.SaveManager.SaveCompleted -= OnSaveCompleted;
        }

        // ===== METHODS ===== //

        protected override void Setup(Config config)
        {
            _config = config;
            _closeInteraction.InputAction.RegisterPerformed(OnClosePressed);
            UpdateSavesList();
            _savesListUI.Show();

            // Both dialogs start hidden on every opening, even if one was left showing before.
            _overrideSaveWindow.Hide();
            _removeConfirmWindow.Hide();
        }
        
        private void OnClosePressed(InputAction.CallbackContext ctx)
        {
            _closeInteraction.InputAction.UnregisterPerfomed(OnClosePressed);
            Hide();
            _config?.onClose?.Invoke();
        }

        public override void Hide()
        {
            // Unregistering here as well covers closes that do not come through the close input.
            _closeInteraction.InputAction.UnregisterPerfomed(OnClosePressed);
            _overrideSaveWindow.Hide();
            _removeConfirmWindow.Hide();
            base.Hide();
        }

        public void RequestSaveData(ISaveData saveData)
        {
            // Example: a slot with HasData true saves only after the overwrite dialog is accepted;
            // with HasData false it saves right away.
            if (saveData.HasData)
            {
                _savesListUI.Hide();

                var config = new ModalWindowUI.Config(
                    () => OnSaveGame(saveData),
                    OnOverrideSaveCanceled);
                _overrideSaveWindow.Show(config);
            }
            else
            {
                OnSaveGame(saveData);
            }
        }

        public void RequestSaveRemove(ISaveData saveData)
        {
            _savesListUI.Hide();

            var config = new ModalWindowUI.Config(
                () => OnRemoveSave(saveData),
                OnRemoveCanceled);
            _removeConfirmWindow.Show(config);
        }

        private void OnOverrideSaveCanceled()
        {
            _savesListUI.Show();
            _overrideSaveWindow.Hide();
        }
        
        private void OnRemoveCanceled()
        {
            _savesListUI.Show();
            _removeConfirmWindow.Hide();
        }

        public IEnumerable<ISaveData> GetSavesData()
        {
            // Filtering by SaveType keeps autosave and quicksave slots out of this menu, so they
            // cannot be saved over or removed here.
            return Game.Instance.SaveManager.SavesData.Where(
                x => x.SaveType != SaveType.AutoSave && x.SaveType != SaveType.QuickSave);
        }

        public void OnSaveGame(ISaveData saveData)
        {
            _overrideSaveWindow.Hide();
            
            // Entries that are not SaveSlotData are not saved, but the dialog still closes and the
            // list comes back.
            if (saveData is SaveSlotData gameSaveData)
            {
                Game.Instance.SaveManager.Save(gameSaveData);
            }
            
            _savesListUI.Show();
        }

        public void OnRemoveSave(ISaveData saveData)
        {
            _removeConfirmWindow.Hide();
            _savesListUI.Show();
            
            if (saveData is SaveSlotData gameSaveData)
            {
                Game.Instance.SaveManager.Clear(gameSaveData);
            }
            
            // Rebuilt after clearing so the slot shows its new state.
            UpdateSavesList();
        }
        
        private void UpdateSavesList()
        {
            var savesData = GetSavesData();
            // Choosing a slot goes through RequestSaveData, so a filled slot asks before it is
            // overwritten.
            _savesListUI.Setup(savesData, RequestSaveData, RequestSaveRemove);
        }
        
        private void OnSaveCompleted(ISaveData saveData)
        {
            // A save completed while the menu is inactive does not rebuild the list; Setup
            // rebuilds it on the next opening.
            if (IsActive)
            {
                UpdateSavesList();
            }
        }
    }
}
