/*
 * Handles shop purchases and item unlocks by item unique id, charging money through the currency
 * manager. Unlocked ids live in a set and purchase counts in an Easy Save dictionary, and events
 * fire on each unlock or purchase. Setup has to run before Buy, because Buy uses the currency
 * manager that Setup fetches.
 */
using System.Collections.Generic;
using Dalmelix.UI.Shop;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
	public class ShopManager : MonoBehaviour, IShopManager
	{
		[System.Serializable]
		public class BoughtItemsDictionary : ES3Internal.ES3SerializableDictionary<string, int>
		{
			protected override bool KeysAreEqual(string a, string b)
			{
				return a.Equals(b);
			}

			protected override bool ValuesAreEqual(int a, int b)
			{
				return a == b;
			}
		}
		
		private ICurrencyManager m_CurrencyManager;
		
		public HashSet<string> UnlockedItems { get; set; } = new();
		public BoughtItemsDictionary BoughtItems { get; set; } = new();
		
		public event UnityAction<IShopItem, GameObject> ItemBought;
		public event UnityAction<string> ItemUnlocked;

		public void Setup()
		{
			m_CurrencyManager = GameplayManager.GetManager<ICurrencyManager>();
		}
		
		/// <summary>
		/// Non-IShopItem objects are always reported as locked.
		/// </summary>
		public bool IsUnlocked(ScriptableObject item) => item is IShopItem shopItem && UnlockedItems.Contains(shopItem.UniqueID.Identifier);

		public void UnlockItem(ScriptableObject item)
		{
			// HashSet.Add returns false for an id that is already present, so ItemUnlocked fires
			// only the first time an item is unlocked.
			if (item is IShopItem shopItem && UnlockedItems.Add(shopItem.UniqueID.Identifier))
			{
				ItemUnlocked?.Invoke(shopItem.UniqueID.Identifier);
			}
		}

		public bool Buy(IShopItem item, float pricesMultiplier, Vector3 position, Quaternion rotation)
		{
			// The price is rounded up after scaling. A price of 10 with multiplier 1.15 gives 11.5
			// and charges 12. Nothing is spawned or counted when ConsumeMoney returns false.
			if (m_CurrencyManager.ConsumeMoney(Mathf.CeilToInt(item.Price * pricesMultiplier)))
			{
				GameObject spawnedObject = item.SpawnPrefab(position, rotation);
				
				// ItemBought fires before the count is updated, so listeners that read BoughtItems
				// see the previous count.
				ItemBought?.Invoke(item, spawnedObject);

				// Starts the count at 1 for an id bought for the first time and otherwise adds 1.
				BoughtItems[item.UniqueID.Identifier] = BoughtItems.TryGetValue(item.UniqueID.Identifier, out int count) ? count + 1 : 1;
                
				return true;
			}

			return false;
		}

		public bool WasBought(WorkshopItem item)
		{
			// True only when the id has an entry whose count is above zero.
			return BoughtItems.ContainsKey(item.UniqueID.Identifier) && BoughtItems[item.UniqueID.Identifier] > 0;
		}
	}
}
