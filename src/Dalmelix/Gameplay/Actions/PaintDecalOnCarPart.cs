/*
 * Gameplay action that finds the part fitted in one slot of a car and paints a procedural decal
 * set onto it. It does nothing when the car, its structure module or the slot is missing, or when
 * the slot is empty.
 */
using Dalmelix.Interactables.Outlines;
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Procedural;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class PaintDecalOnCarPart : IGameplayAction
    {
        [SerializeField] private CarIdentifier _car;
        [SerializeField] private CarSlotIdentifier _slot;
        [SerializeField] private SpawnProceduralDecal _decals;

        public void Invoke()
        {
            if (GameplayManager.TryGetManager<ILevelManager>(out var manager) &&
            manager.TryGetCar(_car, out var car) &&
            car.TryGetModule<ICarStructureModule>(out var structure) && structure.TryGetSlot(_slot, out var slot) && slot.IsOccupied)
            {
                var part = slot.CarPart;
                var targetTransform = part.transform;

                // When the part has a state view, the decals go under the active view's transform.
                // Any null along that chain falls back to the part's own transform.
                if (part.TryGetComponent<CarPartStateView>(out var view))
                {
                    targetTransform = view.View?.Active?.View?.transform ?? part.transform;
                }

                // The spawner is parented to the target and then reset to the target's origin and
                // rotation, so it lines up with the part's local space.
                var spawnedDecals = GameObject.Instantiate(_decals, targetTransform);
                spawnedDecals.transform.localPosition = Vector3.zero;
                spawnedDecals.transform.localRotation = Quaternion.identity;

                // Painting is put off to the next frame, after the spawner has been parented and
                // placed. The spawner GameObject is then destroyed 0.1 seconds after PaintAll.
                Invoker.InvokeNextFrame(() =>
                {
                    spawnedDecals.PaintAll();
                    GameObject.Destroy(spawnedDecals.gameObject, 0.1f);
                });
            }
        }
    }
}
