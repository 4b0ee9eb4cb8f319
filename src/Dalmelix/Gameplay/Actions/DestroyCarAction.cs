/*
 * Gameplay action that removes the car matching _car, found through the level manager. If the
 * manager or the car cannot be found, nothing happens.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class DestroyCarAction : IGameplayAction
    {
        [SerializeField] private CarIdentifier _car;

        public void Invoke()
        {
            if (GameplayManager.TryGetManager<ILevelManager>(out var manager) && manager.TryGetCar(_car, out var car))
            {
                car.Remove();
            }
        }
    }
}
