/*
 * Tutorial condition met when an item is inserted into a storage. It matches any storage while
 * `_any` is set (the default), or otherwise only storages whose `Identifier` equals
 * `_storageIdentifier`. The behaviour listens on the gameplay event bus for storage item events.
 */
using System;
using Dalmelix.Gameplay.Storage;
using Dalmelix.Managers;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Tutorials
{
    [Serializable]
    public class ItemInsertedToStorageCondition : ITutorialCondition
    {
        [SerializeField]
        private bool _any = true;
        [SerializeField]
        private ItemDefinition _storageIdentifier;

        public void Setup(ITutorialsManager tutorialsManager)
        {
            tutorialsManager.SpawnConditionBehaviour<ItemInsertedToStorageConditionBehaviour>(this);
        }

        public bool IsValid(StorageBehaviour storage)
        {
            // With `_any` true the storage is not inspected. With `_any` false and no identifier
            // assigned, only storages with a null `Identifier` match.
            return _any || storage.Identifier == _storageIdentifier;
        }
    }

    internal class ItemInsertedToStorageConditionBehaviour : ITutorialConditionBehaviour
    {

        private IEventBus _eventBus;
        private ItemInsertedToStorageCondition _insertCondition;

        public override void Setup(ITutorialCondition condition)
        {
            base.Setup(condition);
            // Setup expects to be spawned by `ItemInsertedToStorageCondition`; for any other
            // condition type the cast gives null.
            _insertCondition = condition as ItemInsertedToStorageCondition;
            GameplayManager.GetManager(out _eventBus);
            _eventBus.Register<StorageItemActionEvent>(OnStorageEvent);
        }

        private void OnDisable()
        {
            // The null check covers a disable before `Setup` ran. Two inserts in one frame can
            // both report, but once the first clears the manager's current condition, the second
            // no longer matches and is ignored.
            _eventBus?.Unregister<StorageItemActionEvent>(OnStorageEvent);
        }

        private void OnStorageEvent(StorageItemActionEvent ctx)
        {
            if (ctx.Action == StorageItemActionEvent.ActionType.Insert && _insertCondition.IsValid(ctx.Storage))
            {
                OnConditionFulfilled();
            }
        }
    }
}
