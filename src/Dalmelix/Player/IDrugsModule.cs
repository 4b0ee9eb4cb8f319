/*
 * Character module tracking intoxication, alcohol and pass-out amounts. Fluids are drunk, alcohol
 * can be added directly, a lock amount can be set or reset, and events mark drinking and passing
 * out.
 */
using Dalmelix.Fluids;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Player
{
	public interface IDrugsModule : ICharacterModule
	{
        void Drink(Fluid fluid);
        
        float Intoxication { get; }
        
        float PassOutAmount { get; }

        bool IsPassingOut { get; }

        float AlcoholAmount { get; }

        event UnityAction OnDrinking;

        event UnityAction OnPassOut;

        void SetLockAmount(float amount);
        void ResetLockAmount();
        void AddAlcohol(float amount);
    }
}
