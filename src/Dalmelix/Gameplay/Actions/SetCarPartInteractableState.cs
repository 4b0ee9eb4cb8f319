/*
 * Gameplay action that sets the interactable state of the part fitted in one slot of a car. The
 * part is reached through the level manager and then the car's structure module.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class SetCarPartInteractableState : IGameplayAction
    {
        [SerializeField] private CarIdentifier _car;
        [SerializeField] private CarSlotIdentifier _slot;
        [SerializeField] private bool _state;

        public void Invoke()
        {
            if (!GameplayManager.TryGetManager<ILevelManager>(out var manager) || !manager.TryGetCar(_car, out var car))
            {
                return;
            }

            if (!car.TryGetModule<ICarStructureModule>(out var structure) || !structure.TryGetSlot(_slot, out var slot))
            {
                return;
            }

            // An empty slot, or a part that is not interactable, is left unchanged. Missing
            // managers, cars and slots are already handled by the early returns above.
            if (slot.IsOccupied && slot.CarPart.IsInteractable)
            {
                slot.CarPart.Interactable.SetState(_state);
            }
        }
    }
}
