/*
 * Gameplay action that raises the local player's alcohol over time, either to the drugs module's
 * pass-out amount or to _targetAmount. The ramp runs as a coroutine on the drugs module's own
 * MonoBehaviour, so it stops if that component is disabled or destroyed.
 */
using Dalmelix.Player;
using PolymindGames;
using System;
using System.Collections;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class SetAlcoholAmount : IGameplayAction
    {
        [SerializeField] private bool _toPassOut = true;
        [SerializeField] private float _targetAmount = 20f;
        [SerializeField] private float _duration = 1f;

        public void Invoke()
        {
            var player = PolymindGames.Player.LocalPlayer;

            if (player != null && player.TryGetModule<IDrugsModule>(out var drugsModule))
            {
                MonoBehaviour monoBehaviour = drugsModule as MonoBehaviour;
                
                if(monoBehaviour != null)
                {
                    // If the drugs module is not a MonoBehaviour, nothing can host the coroutine
                    // and the action does nothing.
                    monoBehaviour.StartCoroutine(EnumeratePassOut());
                }
            }
        }


        private IEnumerator EnumeratePassOut()
        {
            var character = PolymindGames.Player.LocalPlayer;
            var drugsModule = character.GetModule<IDrugsModule>();

            // The rate is computed from the full target, as if starting at zero, and each step is
            // capped by the distance left. With a target of 20 and a duration of 1, it adds 20 per
            // second, so starting from 10 it reaches the target in about 0.5 seconds. It also
            // stops early if the player starts passing out.
            float targetAmount = _toPassOut ? drugsModule.PassOutAmount : _targetAmount;
            float speed = targetAmount / _duration;

            while (true)
            {
                float amount = Mathf.Min(speed * Time.deltaTime, Mathf.Abs(targetAmount - drugsModule.AlcoholAmount));
                drugsModule.AddAlcohol(amount);

                if (drugsModule.AlcoholAmount >= targetAmount)
                    break;

                if (drugsModule.IsPassingOut)
                    break;

                yield return null;
            }
        }
    }
}
