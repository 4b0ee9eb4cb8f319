/*
 * Serializable record of one storage slot: its fixed index, whether it is free, the stored object
 * and the name, description and icon shown for it.
 */
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Storage
{

    [Serializable]
    public class StorageCell
    {
        public int Id;
        public bool IsFree;

        public Texture2D ItemIcon;
        public StorageType ItemType;

        [SerializeReference] public GameObject Item;

        [HideInInspector] public string ItemName;
        [HideInInspector] public string ItemDescription;
        [HideInInspector] public Sprite ItemSprite;

        public StorageCell(int index)
        {
            Id = index;

            // New cells start free through the same reset that RemoveItem uses.
            FreeCell();
        }

        public void FreeCell()
        {
            IsFree = true;

            // Name, sprite and description are not cleared here; the next SetData overwrites them.
            Item = null;
            ItemIcon = null;
            ItemType = StorageType.None;
        }

        public void SetData(string itemName, Sprite itemSprite)
        {
            ItemName = itemName;
            ItemSprite = itemSprite;
            ItemDescription = string.Empty;

            // A null sprite leaves ItemIcon unchanged, which is null after FreeCell.
            if (itemSprite != null)
            {
                ItemIcon = itemSprite.texture;
            }
        }

        public void SetDescription(string itemDescription)
        {
            ItemDescription = itemDescription;
        }
    }
}
