/*
 * Gameplay action that switches the local player's slurring module on or off according to _state.
 * It does nothing if there is no local player or the module is missing.
 */
using Dalmelix.Player;
using PolymindGames;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class SetSlurringState : IGameplayAction
    {
        [SerializeField] private bool _state;

        // IGameplayAction

        public void Invoke()
        {
            if (PolymindGames.Player.LocalPlayer != null && PolymindGames.Player.LocalPlayer.TryGetModule<ISlursModule>(out var slurs))
            {
                slurs.IsActive = _state;
            }
        }
    }
}
