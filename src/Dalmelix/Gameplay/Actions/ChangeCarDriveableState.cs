/*
 * Gameplay action that finds a car by identifier through the level manager and sets whether its
 * driving module can be possessed. It does nothing if the manager, the car or the module is
 * missing.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class ChangeCarDriveableState : IGameplayAction
    {
        [SerializeField] private bool _isDriveable = true;
        [SerializeField]
        [ScriptableSelectorAttribute(false)]
        private CarIdentifier _identifier;

        public void Invoke()
        {
            if (GameplayManager.TryGetManager<ILevelManager>(out var manager) && manager.TryGetCar(_identifier, out var car) && car.TryGetModule<ICarDrivingModule>(out var drivingModule))
            {
                drivingModule.SetPossessionAvailability(_isDriveable);
            }
        }
    }
}
