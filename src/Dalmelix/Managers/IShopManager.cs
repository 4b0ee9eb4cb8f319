/*
 * Shop manager. Buy takes an item, a price multiplier, a position and a rotation and returns a
 * bool, and an ItemBought event carries the item and a GameObject. Items can be unlocked by
 * ScriptableObject and checked for unlock or past purchase.
 */
using Dalmelix.Interactables;
using Dalmelix.UI.Shop;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
	public interface IShopManager : IGameplayManager
	{
        event UnityAction<IShopItem, GameObject> ItemBought;
        bool Buy(IShopItem item, float pricesMultiplier, Vector3 position, Quaternion rotation);

        event UnityAction<string> ItemUnlocked;
        void UnlockItem(ScriptableObject item);
        bool IsUnlocked(ScriptableObject item);

        bool WasBought(WorkshopItem item);
    }
}
