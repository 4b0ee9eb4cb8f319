/*
 * Reward that unlocks the configured shop item through IShopManager; it is skipped when no shop
 * manager exists and ignores the data dictionary.
 */
using Dalmelix.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class UnlockShopItemSalary : ISalary
    {
        [SerializeField] private ScriptableObject _item;

        public void Setup()
        {
        }

        public void Apply(Dictionary<string, object> data)
        {
            if (GameplayManager.TryGetManager<IShopManager>(out var shopManager))
            {
                shopManager.UnlockItem(_item);
            }
        }

        public void OnValidate(ScriptableObject root)
        {
        }
    }
}
