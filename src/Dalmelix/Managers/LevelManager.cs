/*
 * Keeps the level's registries of cars and item identifiers, which other code can query. Cars are
 * held in a list without duplicates and searched linearly by CarIdentifier. Item identifiers are
 * held in a hash set, and FindIdentifiers filters them by definition into a fresh list.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Managers
{
	public class LevelManager : MonoBehaviour, ILevelManager
	{
		/// <summary>
		/// Hash set with an initial capacity of 100, so registering an identifier twice keeps one
		/// entry.
		/// </summary>
		private HashSet<ItemIdentifier> m_Identifiers = new(100);

		private readonly List<Car> m_Cars = new();

		public void Setup()
		{
		}

		public void RegisterCar(Car car)
		{
			// The linear Contains check keeps a car from being listed twice, at O(n) cost per
			// registration.
			if (!m_Cars.Contains(car))
				m_Cars.Add(car);
		}
		public void UnregisterCar(Car car) => m_Cars.Remove(car);
		/// <summary>
		/// Returns the first registered car whose Identifier equals the argument by ==, searching
		/// in registration order. Returns null and false if none matches.
		/// </summary>
		public bool TryGetCar(CarIdentifier identifier, out Car car)
		{
			foreach (Car findCar in m_Cars)
			{
				if (findCar.Identifier == identifier)
				{
					car = findCar;
					return true;
				}
			}
            
			car = null;
			return false;
		}
		/// <summary>
		/// Returns the internal list itself, so callers see later registrations. Registering or
		/// unregistering while a caller enumerates it throws.
		/// </summary>
		public IEnumerable<Car> GetAllCars() => m_Cars;
		
		public void RegisterIdentifier(ItemIdentifier identifier) => m_Identifiers.Add(identifier);
		public void UnregisterIdentifier(ItemIdentifier identifier) => m_Identifiers.Remove(identifier);

		/// <summary>
		/// A new list is built on every call, containing each registered identifier whose Has
		/// accepts the definition. It is empty if none match.
		/// </summary>
		public List<ItemIdentifier> FindIdentifiers(ItemDefinition definition)
		{
			var identifiers = new List<ItemIdentifier>();

			foreach (ItemIdentifier identifier in m_Identifiers)
			{
                if (identifier.Has(definition))
                    identifiers.Add(identifier);
            }

			return identifiers;
		}
	}
}
