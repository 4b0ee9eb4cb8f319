/*
 * Completes the condition when a chosen grabbable slot reports an attach or a detach, depending on
 * the serialized mode. SetupSlot finds the slot in one of two ways: directly from the assigned
 * holder, or in identifier mode by searching level identifiers through the level manager. The
 * result is stored in _slot and subscribed to, and the holder object is marked as a quest item.
 */
using Dalmelix.Interactables;
using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Grabbable Slot State Changed [Attached-Detached]")]
    public class GrabbableSlotStateChangedConditionTrigger : BaseQuestConditionTrigger
    {
        private enum Mode
        {
            Attached,
            Detached
        }

        private enum SlotMode
        {
            Reference,
            Identifier
        }

        [SerializeField]
        private SlotMode _slotMode;
        /// <summary>
        /// Keeps values that were serialized under the old field name.
        /// </summary>
        [FormerlySerializedAs("_grabbableSlot")]
        [SerializeField]
        private GameObject _grabbableSlotHolder;
        [SerializeField]
        [DataReferenceDetails(HasLabel = true, HasIcon = true)]
        private DataIdReference<ItemDefinition> _slotIdentifier;
        [SerializeField]
        private Mode _mode;
        
        // States.
        private IGrabbableSlot _slot;
        
        public override void OnTriggerEnabled()
        {
            SetupSlot();
            
            // The conversion of UnityEngine.Object to bool uses Unity's null check. A slot that
            // was not found, or whose component is destroyed, is skipped.
            if (_slot as Object)
            {
                _slot.Attached += OnAttached;
                _slot.Detached += OnDetached;
            }
            
            MarkAsQuestItem(_grabbableSlotHolder);
        }

        public override void OnTriggerDisabled()
        {
            if (_slot as Object)
            {
                _slot.Attached -= OnAttached;
                _slot.Detached -= OnDetached;
            }
            
            ClearMarkedItems();
        }

        private void OnAttached(IGrabbable grabbable)
        {
            if (_mode == Mode.Attached)
                OnConditionMeet();
        }

        private void OnDetached(IGrabbable grabbable)
        {
            if (_mode == Mode.Detached)
                OnConditionMeet();
        }

        private void SetupSlot()
        {
            switch (_slotMode)
            {
                case SlotMode.Reference:
                    _slot = _grabbableSlotHolder.GetComponent<IGrabbableSlot>();
                    break;
                // Takes the first identifier object that carries an IGrabbableSlot component. The
                // holder is replaced with that slot's game object, so MarkAsQuestItem marks the
                // object that was found.
                case SlotMode.Identifier:
                    if (GameplayManager.TryGetManager(out ILevelManager levelManager))
                    {
                        var identifiers = levelManager.FindIdentifiers(_slotIdentifier.Def);
                        foreach (var identifier in identifiers)
                        {
                            if (identifier.TryGetComponent(out _slot))
                            {
                                _grabbableSlotHolder = _slot.gameObject;
                                break;
                            }
                        }
                    }
                    break;
            }
        }
    }
}
