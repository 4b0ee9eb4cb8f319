/*
 * Gameplay action that adds or removes a set of interactions on a car found through the level
 * manager, with _mode choosing which. Nothing happens if the car is not found.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class SetCarInteractionState : IGameplayAction
    {
        private enum Mode
        {
            Add,
            Remove,
        }


        [SerializeField] private CarIdentifier _car;
        /// <summary>
        /// Defaults to All, so an entry left unchanged adds or removes every interaction.
        /// </summary>
        [SerializeField] private CarInteractions _interactions = CarInteractions.All;
        [SerializeField] private Mode _mode;

        public void Invoke()
        {
            if (GameplayManager.TryGetManager<ILevelManager>(out var manager) && manager.TryGetCar(_car, out var car))
            {
                if (_mode == Mode.Add)
                    car.AddInteractions(_interactions);
                else
                    car.RemoveInteractions(_interactions);
            }
        }
    }
}
