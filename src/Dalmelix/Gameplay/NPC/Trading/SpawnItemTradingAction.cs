using System;
using Dalmelix.UI.Shop;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC.Trading
{
    /// <summary>
    /// Gives the character an item, spawned as the shop spawns a bought one, at an offset from
    /// the trading NPC.
    /// </summary>
    [Serializable]
    public class SpawnItemTradingAction : ITradingAction
    {
        [SerializeField] private ShopItem _item;
        [SerializeField] private Vector3 _spawnOffset;

        public void Trade(NpcTradingBehaviour owner, ICharacter character) =>
            _item.SpawnPrefab(owner.transform.TransformPoint(_spawnOffset), owner.transform.rotation);
    }
}
