/*
 * Listens on the event bus for items inserted into the storage whose identifier matches the
 * serialized one, and records which listed item definitions have been inserted. In All mode the
 * condition is met once every listed definition has been matched at least once. In Any mode a
 * single match is enough.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Insert Item To Storage")]
    public class InsertItemToStorageConditionTrigger : BaseQuestConditionTrigger
    {
        private enum Mode
        {
            All,
            Any
        }

        /// <summary>
        /// Holds indexes into _itemsIdentifiers rather than items, so inserting the same kind of
        /// item twice counts only once.
        /// </summary>
        public HashSet<int> InsertedItems { get; set; } = new HashSet<int>();

        [SerializeField]
        private ItemDefinition _storageIdentifier;
        [SerializeField]
        private Mode _mode;

        [SerializeField]
        private List<ItemDefinition> _itemsIdentifiers;
        
        private IEventBus _eventBus;
        
        public override void OnTriggerEnabled()
        {
            GameplayManager.GetManager(out _eventBus);
            _eventBus.Register<StorageItemActionEvent>(OnStorageItemAction);
        }

        public override void OnTriggerDisabled()
        {
            _eventBus?.Unregister<StorageItemActionEvent>(OnStorageItemAction);
        }

        private void OnStorageItemAction(StorageItemActionEvent ctx)
        {
            if (ctx.Action == StorageItemActionEvent.ActionType.Insert && ctx.Storage.Identifier == _storageIdentifier)
            {
                OnItemInserted(ctx.Item);
            }
        }

        private void OnItemInserted(GameObject item)
        {
            // One inserted object can match several list entries, and each matching index is
            // added.
            if (item.TryGetComponent(out ItemIdentifier itemIdentifier))
            {
                for (int i = 0; i < _itemsIdentifiers.Count; i++)
                {
                    var itemIdentifierDefinition = _itemsIdentifiers[i];
                    if (itemIdentifier.Has(itemIdentifierDefinition))
                    {
                        InsertedItems.Add(i);
                    }
                }
            }
            
            // The mode is checked after every insert into the storage, including inserts that
            // matched nothing. Example: with three definitions in All mode, inserting the first
            // and third leaves the set at {0, 2}, a count of 2, so the condition waits for the
            // second. With an empty list, All mode is met by the first insert.
            switch (_mode)
            {
                case Mode.All:
                    if (InsertedItems.Count >= _itemsIdentifiers.Count)
                    {
                        OnConditionMeet();
                    }
                    break;
                case Mode.Any:
                    if (InsertedItems.Count > 0)
                    {
                        OnConditionMeet();
                    }
                    break;
            }
        }
    }
}
