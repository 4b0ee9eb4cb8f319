/*
 * Gameplay action that, depending on _lockAlcoholState, either locks the local player's alcohol
 * amount at _targetAlcoholAmount or releases that lock. It does nothing if there is no local
 * player or no drugs module.
 */
using Dalmelix.Player;
using PolymindGames;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class ChangeDrugState : IGameplayAction
    {
        [SerializeField] private bool _lockAlcoholState = true;
        [SerializeField] private float _targetAlcoholAmount = -1f;


        // IGameplayAction

        public void Invoke()
        {
            if (PolymindGames.Player.LocalPlayer != null && PolymindGames.Player.LocalPlayer.TryGetModule<IDrugsModule>(out var drugs))
            {
                if (_lockAlcoholState)
                    drugs.SetLockAmount(_targetAlcoholAmount);
                else
                    drugs.ResetLockAmount();
            }
        }
    }
}
