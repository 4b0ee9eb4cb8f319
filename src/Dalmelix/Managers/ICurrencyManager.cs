/*
 * Gameplay manager holding an integer money balance that can be set, added to or consumed. A
 * MoneyChanged event carries an int, and audio is locked and unlocked by string key.
 */
using Dalmelix.Interactables;
using PolymindGames.InventorySystem;
using PolymindGames.SaveSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
	public interface ICurrencyManager : IGameplayManager
	{
		int Money { get; }

		event UnityAction<int> MoneyChanged;

        void SetMoney(int amount);

        void AddMoney(int amount);

        /// <summary>
        /// Returns a bool, so callers can tell whether the money was consumed.
        /// </summary>
        bool ConsumeMoney(int amount);
        
        void LockAudio(string locker);
        void UnlockAudio(string locker);
    }
}
