/*
 * Keeps one randomly chosen prefab at a spawn point and shows a placeholder while it is empty.
 * When the item is grabbed or collected, a countdown of random length starts through
 * UpdateManager, and the item respawns when it expires. LoadState restores either the countdown or
 * the previously spawned object after loading.
 */
using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.ProceduralMotion;
using ScriptableObjectArchitecture;
using UnityEngine;

namespace Dalmelix.Interactables
{
	public class CollectablesSpawner : MonoBehaviour
	{
		[SerializeField]
		private GameObjectCollection _prefabsCollection;
		[SerializeField]
		private GameObject _emptyView;
		[SerializeField]
		private Transform _spawnPoint;
		[SerializeField]
		[Tooltip("If set true, the spawned collectable will have physics enabled.")]
		private bool _allowPhysics;

		/// <summary>
		/// Respawn delay range in seconds, from which RandomInRange draws each delay.
		/// </summary>
		[SerializeField]
		private Vector2 _respawnTime = new Vector2(40, 60);

		private bool _isRegistered;

		public Grabbable Spawned { get; private set; }
		public float SpawnTime { get; private set; }

		private void Start()
		{
			// During loading, nothing is spawned here; LoadState decides what exists.
			if (GameplayManager.IsLoading)
			{
				return;
			}

			if (Spawned == null)
			{
				Spawn();
			}
		}

		private void OnDisable()
		{
			if (_isRegistered)
			{
				_isRegistered = false;
				UpdateManager.RemoveUpdate(OnSpawnCountdown);
			}
		}

		private void Spawn()
		{
			// The instance is parented to the spawn point and made kinematic unless physics is
			// allowed.
			Grabbable collectable = Instantiate(_prefabsCollection.GetRandom(), _spawnPoint).GetComponent<Grabbable>();

			if(!_allowPhysics)
			{
				collectable.m_rigidbody.isKinematic = true;
			}

			// Both a grab and a container collection end occupancy; OnCollected removes both
			// subscriptions.
			collectable.OnGrabbed += OnCollected;
			if (collectable is Collectable varCollectable)
			{
				varCollectable.Collected.AddListener(OnCollected);
			}

			Spawned = collectable;

			_emptyView.SetActive(false);
		}

		private void OnCollected()
		{
			Spawned.OnGrabbed -= OnCollected;
			if (Spawned is Collectable varCollectable)
			{
				varCollectable.Collected.RemoveListener(OnCollected);
			}
			Spawned = null;

			_emptyView.SetActive(true);

			PrepareNextSpawn(_respawnTime.RandomInRange());
		}

		private void PrepareNextSpawn(float delay)
		{
			SpawnTime = delay;
			_isRegistered = true;
			UpdateManager.AddUpdate(OnSpawnCountdown);
		}

		private void OnSpawnCountdown(float delta)
		{
			// With a 40 s delay, each tick subtracts its delta, and at 0 or below the countdown
			// unregisters before spawning the next item.
			SpawnTime -= delta;
			if (SpawnTime <= 0)
			{
				_isRegistered = false;
				UpdateManager.RemoveUpdate(OnSpawnCountdown);
				Spawn();
			}
		}

		public void LoadState(float spawnTime, long spawnedRefId)
		{
			// No saved reference means the spawner was empty, so the countdown resumes from the
			// saved remaining time.
			if(spawnedRefId <= 0)
			{
				Spawned = null;
				_emptyView.SetActive(true);
				PrepareNextSpawn(spawnTime);
				return;
			}

			// After objects load, the saved reference is looked up in the ES3 reference manager. A
			// missing object is replaced by a new spawn; an object without a Grabbable is
			// destroyed and replaced.
			GameplayManager.LoadingObjectsState += delegate
			{
				GameObject obj = ES3Internal.ES3ReferenceMgrBase.Current.Get(spawnedRefId, false) as GameObject;
				if (obj == null)
				{
					Spawn();
				}
				else if (obj.TryGetComponent(out Grabbable grabbable))
				{
					Spawned = grabbable;
					if (!_allowPhysics)
					{
						grabbable.m_rigidbody.isKinematic = true;
					}
					grabbable.OnGrabbed += OnCollected;
					if (grabbable is Collectable varCollectable)
					{
						varCollectable.Collected.AddListener(OnCollected);
					}
				}
				else
				{
					Destroy(obj);
					Spawn();
				}
			};
		}
	}
}
