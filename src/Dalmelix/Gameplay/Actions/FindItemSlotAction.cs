/*
 * Gameplay action that searches the level for objects identified by a given item definition. It
 * reports the first one that carries an ItemSlot through two UnityEvents: one passes the slot and
 * the other its GameObject.
 */
using Dalmelix.Interactables;
using Dalmelix.Interactables.Slots;
using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.InventorySystem;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class FindItemSlotAction : IGameplayAction
    {
        [SerializeField, DataReferenceDetails(HasLabel = true, HasIcon = true)] private DataIdReference<ItemDefinition> _target;
        public ItemSlotEvent OnSlotFound = new ItemSlotEvent();
        public GameObjectEvent OnTargetFound = new GameObjectEvent();


        // Invocation

        public void Invoke()
        {
            if (GameplayManager.TryGetManager<ILevelManager>(out var manager))
            {
                // Identifiers are checked in the order the manager returns them, and those without
                // an ItemSlot are skipped. If none has one, neither event fires.
                foreach (var identifier in manager.FindIdentifiers(_target.Def))
                {
                    if (identifier.TryGetComponent<ItemSlot>(out var slot))
                    {
                        OnSlotFound?.Invoke(slot);
                        OnTargetFound?.Invoke(slot.gameObject);


                        // Stops at the first match, so each event fires at most once per Invoke.
                        break;
                    }
                }
            }
        }


        // Nested

        [Serializable]
        public class ItemSlotEvent : UnityEvent<ItemSlot> { }

        [Serializable]
        public class GameObjectEvent : UnityEvent<GameObject> { }
    }
}
