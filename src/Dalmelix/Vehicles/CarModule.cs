/*
 * Base for car modules: EnableModule records the owning car and marks the module enabled, and the
 * Unity lifecycle hooks are empty overridable methods.
 */
using PolymindGames;
using UnityEngine;


namespace Dalmelix.Vehicles
{
	public abstract class CarModule : MonoBehaviour
	{
		public bool IsEnabled { get; private set; }
		public Car Car { get; private set; }

		protected virtual void Awake() { }

		protected virtual void OnEnable() { }

		protected virtual void OnDisable() { }

		public virtual void EnableModule(Car car)
		{
			Car = car;
			IsEnabled = true;
		}
	}
}
