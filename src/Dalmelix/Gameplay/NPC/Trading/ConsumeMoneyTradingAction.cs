using System;
using Dalmelix.Managers;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC.Trading
{
    /// <summary>
    /// The character pays the price from the player's money.
    /// </summary>
    [Serializable]
    public class ConsumeMoneyTradingAction : ITradingAction
    {
        [SerializeField] private int _price;

        public void Trade(NpcTradingBehaviour owner, ICharacter character) =>
            GameplayManager.GetManager<ICurrencyManager>().ConsumeMoney(_price);
    }
}
