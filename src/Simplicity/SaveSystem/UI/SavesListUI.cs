/*
 * Pooled list of save slots inside a panel. Setup first releases every active slot back to the
 * pool. It then takes one slot per save, places it by position and sets it up with the given
 * callbacks. The pool's get and release hooks activate or deactivate slots and keep _activeSlots
 * in step with what is shown.
 */
using System.Collections.Generic;
using MELRALIX.Saving;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Pool;

namespace Simplicity.SaveSystem.UI
{
    public class SavesListUI : MonoBehaviour
    {
        // ===== FIELDS ===== //

        [SerializeField] private PanelUI _panel;
        [SerializeField] private SaveSlotUI _slotPrefab;
        [SerializeField] private RectTransform _container;

        private ObjectPool<SaveSlotUI> _slotsPool;
        private readonly List<SaveSlotUI> _activeSlots = new List<SaveSlotUI>();


        // ===== UNITY MESSAGES ===== //

        private void Awake()
        {
            // Collection check is on and the default capacity is 10; new slots are instantiated
            // under _container.
            _slotsPool = new ObjectPool<SaveSlotUI>(
                OnCreateSlot,
                OnGetSlot,
                OnReleaseSlot,
                OnDestroySlot,
                true,
                10);
        }

        
        // ===== METHODS ===== //
        
        public void Show()
        {
            _panel.Show(true);
        }

        public void Hide()
        {
            _panel.Show(false);
        }

        
        // ===== LOCAL METHODS ===== //
        
        private SaveSlotUI OnCreateSlot()
        {
            return Instantiate(_slotPrefab, _container);
        }

        private void OnGetSlot(SaveSlotUI slot)
        {
            slot.gameObject.SetActive(true);
            _activeSlots.Add(slot);
        }
        
        private void OnReleaseSlot(SaveSlotUI slot)
        {
            slot.gameObject.SetActive(false);
            _activeSlots.Remove(slot);
        }

        private void OnDestroySlot(SaveSlotUI slot)
        {
            Destroy(slot.gameObject);
        }
        
        public void Setup(IEnumerable<ISaveData> saves, 
            UnityAction<ISaveData> onSlotSelected, UnityAction<ISaveData> onSlotRemoved)
        {
            // Walks backward because each Release removes the slot from _activeSlots through
            // OnReleaseSlot.
            for (int i = _activeSlots.Count - 1; i >= 0; i--)
            {
                _slotsPool.Release(_activeSlots[i]);
            }

            var slotIndex = 0;
            foreach (var save in saves)
            {
                var slot = _slotsPool.Get();
                // The sibling index follows enumeration order, so reused slots appear in the same
                // order as saves.
                slot.transform.SetSiblingIndex(slotIndex++);
                slot.Setup(save, onSlotSelected, onSlotRemoved);
            }
        }
    }
}
