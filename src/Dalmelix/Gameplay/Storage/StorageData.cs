/*
 * Holds one storage type's settings in an asset: display name, number of cells, and the name and
 * icon used for items that provide no display data.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Gameplay.Storage
{
    [CreateAssetMenu(menuName = "Gameplay/Storage/Create Storage Data")]
    public class StorageData : UniqueScriptableObject
    {
        [SerializeField] public LocalizedString storageName;
        /// <summary>
        /// The number of cells StorageBehaviour builds; FillPercentage divides by it.
        /// </summary>
        [SerializeField] private int storageCapacity;

        public LocalizedString StorageName => storageName;
        public int StorageCapacity => storageCapacity;

        public LocalizedString DefaultItemName;
        public Sprite DefaultItemIcon;
    }
}
