/*
 * Level-wide registry for cars and item identifiers. Cars register and unregister, and can be
 * found by CarIdentifier or listed. Identifiers register and unregister, and are looked up by
 * ItemDefinition as a List.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.UI.Shop;
using Dalmelix.Vehicles;
using PolymindGames.InventorySystem;
using PolymindGames.SaveSystem;
using UnityEngine;

namespace Dalmelix.Managers
{
    public interface ILevelManager : IGameplayManager
    {
        void RegisterCar(Car car);
        void UnregisterCar(Car car);
        bool TryGetCar(CarIdentifier identifier, out Car car);
        IEnumerable<Car> GetAllCars();

        void RegisterIdentifier(ItemIdentifier identifier);
        void UnregisterIdentifier(ItemIdentifier identifier);
        List<ItemIdentifier> FindIdentifiers(ItemDefinition definition);
    }
}
