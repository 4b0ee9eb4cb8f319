/*
 * Root component of a car that ties together its modules, its registration with the level and its
 * allowed interactions. Awake collects every ICarModule on the object through a ComponentsCache,
 * enables each one with this car, then sets IsInitialized and raises OnInitialized. The level
 * manager registration follows the enabled state: the car registers in Start and again on each
 * later enable, and unregisters on each disable. Interactions is a flags value that other
 * components query through HasInteraction. Remove raises BeforeRemoved before destroying the
 * object.
 */
using Dalmelix.Interactables;
using Dalmelix.Level;
using Dalmelix.Managers;
using Dalmelix.Watering;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;


namespace Dalmelix.Vehicles
{
	public class Car : MonoBehaviour
	{
		[SerializeField]
		private CarInteractions _interactions = CarInteractions.All;


		[field: SerializeField]
		public CarIdentifier Identifier { get; set; }

		public bool IsInitialized { get; private set; }


		public event UnityAction OnInitialized;
		public event UnityAction BeforeRemoved;


		public CarInteractions Interactions => _interactions;

		[SerializeField]
		private AudioSource _honkAudio;


		private ComponentsCache<ICarModule> m_ComponentsCache;
		/// <summary>
		/// Set in Start. This keeps the first OnEnable, which Unity runs before Start, from
		/// registering the car twice.
		/// </summary>
		private bool m_Started;


		private void Awake()
		{
			// Modules are gathered once here; later lookups go through this cache rather than
			// GetComponent.
			m_ComponentsCache = new(gameObject);
			foreach (var module in m_ComponentsCache.Components)
			{
				module.EnableModule(this);
			}
			IsInitialized = true;
			// Fires during Awake, so listeners that subscribe later must check IsInitialized
			// instead.
			OnInitialized?.Invoke();
		}

		private void Start()
		{
			m_Started = true;
			if (GameplayManager.TryGetManager(out ILevelManager levelManager))
				levelManager.RegisterCar(this);
		}

		private void OnEnable()
		{
			if (m_Started && GameplayManager.TryGetManager(out ILevelManager levelManager))
				levelManager.RegisterCar(this);
		}

		/// <summary>
		/// Unregistering happens on every disable, not just on destroy; registering again
		/// happens in OnEnable once Start has run.
		/// </summary>
		private void OnDisable()
		{
			if (GameplayManager.TryGetManager(out ILevelManager levelManager))
				levelManager.UnregisterCar(this);
		}

		/// <summary>
		/// Tries to get car module from the cache.
		/// </summary>
		public bool TryGetModule<T>(out T module) where T : class, ICarModule => m_ComponentsCache.TryGetComponent(out module);

		/// <summary>
		/// Gets car module from the cache.
		/// </summary>
		public T GetModule<T>() where T : class, ICarModule => m_ComponentsCache.GetComponent<T>();

		/// <summary>
		/// Gets car module from the cache.
		/// </summary>
		public void GetModule<T>(out T module) where T : class, ICarModule => m_ComponentsCache.GetComponent(out module);


		/// <summary>
		/// Requires a Rigidbody on the same object. Both the rigidbody and the transform are
		/// written so that physics and transform reads agree on the new pose.
		/// </summary>
		public void MoveTo(Vector3 position, Quaternion rotation)
		{
			Rigidbody rigidbody = GetComponent<Rigidbody>();

			rigidbody.position = position;
			rigidbody.rotation = rotation;

			transform.position = position;
			transform.rotation = rotation;
		}

		/// <summary>
		/// True only when every bit of the argument is set, so a combined value needs all of its
		/// flags; a zero argument always gives true.
		/// </summary>
		public bool HasInteraction(CarInteractions interaction) => _interactions.HasFlag(interaction);

		/// <summary>
		/// Replaces the whole flag set, unlike Add/RemoveInteractions, which change single bits.
		/// </summary>
		public void SetInteraction(CarInteractions interaction) => _interactions = interaction;

		public void AddInteractions(CarInteractions interactions) => _interactions |= interactions;

		public void RemoveInteractions(CarInteractions interactions) => _interactions &= ~interactions;

		public void Remove()
		{
			// Listeners run while the object still exists; Destroy takes effect later in the
			// frame, and the resulting OnDisable unregisters the car.
			BeforeRemoved?.Invoke();
			Destroy(gameObject);
		}

		public void Honk() => _honkAudio.Play();

	}
}
