using System;
using Dalmelix.Managers;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC.Trading
{
    /// <summary>
    /// Accepts the character while the player's money covers the price.
    /// </summary>
    [Serializable]
    public class MoneyTradingFilter : ITradingFilter
    {
        [SerializeField] private int _price;

        public bool IsValid(NpcTradingBehaviour owner, ICharacter character) =>
            GameplayManager.GetManager<ICurrencyManager>().Money >= _price;
    }
}
