/*
 * Completes the quest condition when listed shop items are bought, either any of them or all of
 * them. Enabling subscribes to the shop manager and rebuilds the set of wanted unique ids. Each
 * purchase of a wanted id is recorded in BoughtItems and then checked against the mode.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.UI.Shop;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/On Product Bought")]
    public class OnProductBoughtConditionTrigger : BaseQuestConditionTrigger
    {
        private enum Mode { Any, All }

        [SerializeField] Mode m_Mode;
        // ReSharper disable once InconsistentNaming
        [SerializeField] List<ScriptableObject> m_Items = new();
        
        /// <summary>
        /// Entries of m_Items that do not implement IShopItem are dropped here.
        /// </summary>
        readonly HashSet<string> ItemsToBuy = new();
        /// <summary>
        /// BoughtItems is never cleared on enable, so earlier purchases keep counting.
        /// </summary>
        public HashSet<string> BoughtItems = new();

        IShopManager m_ShopManager;

        /// <summary>
        /// The manager is fetched once in Awake, so it must already be available at that point.
        /// </summary>
        void Awake() => m_ShopManager = GameplayManager.GetManager<IShopManager>();

        public override void OnTriggerEnabled()
        {
            m_ShopManager.ItemBought += OnItemBought;
            
            ItemsToBuy.Clear();

            foreach (var item in m_Items)
            {
                if (item is IShopItem shopItem)
                    ItemsToBuy.Add(shopItem.UniqueID);
            }
        }

        public override void OnTriggerDisabled() => m_ShopManager.ItemBought -= OnItemBought;
        
        void OnItemBought(IShopItem shopItem, GameObject sceneItem)
        {
            if (ItemsToBuy.Contains(shopItem.UniqueID))
                BoughtItems.Add(shopItem.UniqueID);
            
            switch (m_Mode)
            {
                case Mode.Any:
                    // BoughtItems only grows, so after the first wanted purchase, every later
                    // purchase of any item meets the condition again.
                    if (BoughtItems.Count > 0)
                        OnConditionMeet();
                    break;
                case Mode.All:
                    // Items are counted by unique id. For example, with 3 wanted ids, the
                    // condition is met after 3 distinct ones are bought. With none wanted, 0
                    // equals 0 and any purchase meets it.
                    if (BoughtItems.Count == ItemsToBuy.Count)
                        OnConditionMeet();
                    break;
            }
        }
    }
}
