using Dalmelix.Gameplay.Storage;
using UnityEngine;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when an item is put into or taken out of a storage.
    /// </summary>
    public readonly struct StorageItemActionEvent
    {
        public enum ActionType
        {
            Insert,
            Remove
        }

        public ActionType Action { get; }
        public StorageBehaviour Storage { get; }
        public GameObject Item { get; }

        public StorageItemActionEvent(ActionType action, StorageBehaviour storage, GameObject item)
        {
            Action = action;
            Storage = storage;
            Item = item;
        }
    }
}
