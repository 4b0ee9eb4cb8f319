/*
 * Spawns random prefabs from a collection near this object, grows each one to a random size, keeps
 * it for a lifetime, then shrinks and recycles it. Objects and their animation helpers come from
 * two pools, and each Spawn takes one of each and records both as active. A Scaler drives the
 * animation through an UpdateManager callback. Once its object has shrunk, it unregisters itself
 * and hands both back to the spawner, which releases them to their pools. On destroy, every active
 * scaler is unregistered and every active object destroyed before the pools are cleared.
 */
#pragma warning disable 649
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;
using DG.Tweening;
using ScriptableObjectArchitecture;
using PolymindGames;

namespace Dalmelix.Interactables
{
    public class RandomObjectSpawner : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField] private GameObjectCollection _prefabs;

        /// <summary>
        /// The per-update step is delta divided by this duration, measured as vector length. For
        /// example, with a duration of 0.5 the scale moves 2 units per second, so reaching (1,1,1),
        /// whose length is about 1.73, takes about 0.87 seconds.
        /// </summary>
        [SerializeField] private float _spawnDuration;
        [SerializeField] private float _disappearDuration;
        [SerializeField] private float _lifeTime;
        [SerializeField] private Ease _ease = Ease.Linear;

        /// <summary>
        /// Each range holds the minimum in x and the maximum in y. The X and Z offsets are added to
        /// this spawner's position, and the Y offset to the position passed to Spawn.
        /// </summary>
        [SerializeField] private Vector2 _randomPosXOffset = new Vector2(-1f, 1f);
        [SerializeField] private Vector2 _randomPosYOffset = new Vector2(-1f, 1f);
        [SerializeField] private Vector2 _randomPosZOffset = new Vector2(-1f, 1f);

        /// <summary>
        /// Rotation ranges are in degrees and are used as the object's absolute rotation, not as an
        /// offset from any other rotation.
        /// </summary>
        [SerializeField] private Vector2 _randomRotXOffset = new Vector2(-45f, 45f);
        [SerializeField] private Vector2 _randomRotYOffset = new Vector2(-45f, 45f);
        [SerializeField] private Vector2 _randomRotZOffset = new Vector2(-45f, 45f);
        
        /// <summary>
        /// Range for one uniform scale factor applied to all three axes.
        /// </summary>
        [SerializeField] private Vector2 _randomScaleOffset = new Vector2(0.5f, 1f);
        #endregion

        #region Fields
        private ObjectPool<Scaler> _scalersPool;
        private ObjectPool<GameObject> _prefabsPool;
        private List<Scaler> _activeScalers;
        private List<GameObject> _activePrefabs;

        private GameObject _parent;
        #endregion
        
        
        #region Mono
        private void Awake()
        {
            // Pooled objects are parented under a scene object named Pools. It is looked up by
            // name and created only when that lookup fails.
            _parent = GameObject.Find("Pools");
            if (_parent == null)
                _parent = new GameObject("Pools");
            
            // Collection check is on, default capacity is 10, and the pool keeps at most 10000.
            // Objects released beyond that limit are destroyed through OnDestroyPrefab.
            _prefabsPool = new ObjectPool<GameObject>(CreatePrefab, OnGetPrefab, OnReleasePrefab, OnDestroyPrefab, true, 10, 10000);
            // Scalers need no get or release callbacks because Setup resets all their state. Any
            // scaler the pool discards is unregistered first.
            _scalersPool = new ObjectPool<Scaler>(() => new Scaler(), null, null, (scaler) => scaler.ForceStop(), true, 10, 10000);
            
            _activeScalers = new List<Scaler>(150);
            _activePrefabs = new List<GameObject>(150);
        }

        private void OnDestroy()
        {
            // Running scalers are unregistered so that the update manager stops calling them once
            // this spawner is gone.
            foreach (var scaler in _activeScalers)
            {
                scaler.ForceStop();
            }

            foreach (var obj in _activePrefabs)
            {
                Destroy(obj);
            }
            
            // Clearing the pools runs their destroy callbacks on the idle items they still hold.
            _prefabsPool.Clear();
            _scalersPool.Clear();
            _activePrefabs.Clear();
            _activeScalers.Clear();
        }
        #endregion
        
        
        #region Pools
        private GameObject CreatePrefab()
        {
            // Each instance picks its random prefab when it is created and keeps it on every
            // reuse. Variety across spawns therefore comes from the pool creating new instances.
            var prefab = Instantiate(_prefabs.GetRandom(), _parent.transform);
            prefab.transform.localScale = Vector3.zero;
            prefab.gameObject.SetActive(false);
            
            return prefab;
        }

        private void OnGetPrefab(GameObject obj) => obj.SetActive(true);
		        
        private void OnReleasePrefab(GameObject obj) => obj.SetActive(false);
		        
        private void OnDestroyPrefab(GameObject obj) => Destroy(obj);
        #endregion
        

        #region API
        public void Spawn(Vector3 position)
        {
            // Get activates the object through OnGetPrefab.
            GameObject target = _prefabsPool.Get();
            _activePrefabs.Add(target);

            var randomPosOffset = new Vector3(Random.Range(_randomPosXOffset.x, _randomPosXOffset.y),
                Random.Range(_randomPosYOffset.x, _randomPosYOffset.y),
                Random.Range(_randomPosZOffset.x, _randomPosZOffset.y));

            var randomRotOffset = Quaternion.Euler(new Vector3(
                Random.Range(_randomRotXOffset.x, _randomRotXOffset.y),
                Random.Range(_randomRotYOffset.x, _randomRotYOffset.y), 
                Random.Range(_randomRotZOffset.x, _randomRotZOffset.y)));

            var randomScale = Random.Range(_randomScaleOffset.x, _randomScaleOffset.y);
            
            var finalPosition = new Vector3(transform.position.x + randomPosOffset.x, 
                position.y + randomPosOffset.y, 
                transform.position.z + randomPosOffset.z);
            
            target.transform.position = finalPosition;
            target.transform.rotation = randomRotOffset;
            // Reset to zero because a recycled object comes back at the small leftover scale where
            // its shrink stopped.
            target.transform.localScale = Vector3.zero;

            var scaler = _scalersPool.Get();
            _activeScalers.Add(scaler);
            scaler.Setup(this, target, randomScale, _spawnDuration, _disappearDuration, _ease, _lifeTime);
        }
        #endregion
        
        
        #region Scalers
        private class Scaler : System.IDisposable
        {
            public RandomObjectSpawner Owner;
            public GameObject Target;
            public Vector3 TargetScale;

            public float SpawnDuration;
            public float DisappearDuration;
            public Ease Ease;
            public float Lifetime;        
        
            private Transform _transform;
            private bool _scaleUp;
            private float _lifeLeft;
            private bool _registered;

            public void Setup(RandomObjectSpawner owner, GameObject target, float targetScale, float spawnDuration, float disappearDuration, Ease ease, float lifetime)
            {
                Owner = owner;
                Target = target;
                // Turns the single random factor into a uniform scale vector.
                TargetScale = Vector3.one * targetScale;
                SpawnDuration = spawnDuration;
                DisappearDuration = disappearDuration;
                Ease = ease;
                Lifetime = lifetime;

                _transform = target.transform;
                _scaleUp = true;
                _lifeLeft = Lifetime;
                _registered = true;

                // Each Setup registers one callback, which is removed either at the end of the
                // shrink or by ForceStop.
                UpdateManager.AddUpdate(Update);
            }
            
            public void Update(float delta)
            {
                if (_scaleUp)
                {
                    _transform.localScale = Vector3.MoveTowards(_transform.localScale, TargetScale, delta / SpawnDuration);
                    // Growth ends once the scale is within 0.1 of the target (a squared distance
                    // of 0.01), not exactly on it.
                    if ((_transform.localScale - TargetScale).sqrMagnitude < 0.01f)
                        _scaleUp = false;
                }
                else
                {
                    // The lifetime is counted down only after growth has finished.
                    if (_lifeLeft > 0f)
                    {
                        _lifeLeft -= delta;
                        return;
                    }

                    _transform.localScale = Vector3.MoveTowards(_transform.localScale, Vector3.zero, delta / DisappearDuration);
                    // The shrink ends below a length of 0.1. The callback is removed before both
                    // objects go back to the spawner, so this scaler is not updated again after
                    // release.
                    if (_transform.localScale.sqrMagnitude < 0.01f)
                    {
                        _registered = false;
                        UpdateManager.RemoveUpdate(Update);
                        Owner.Return(Target);
                        Owner.Return(this);
                    }
                }
            }

            public void Dispose()
            {
                if (_registered)
                    UpdateManager.RemoveUpdate(Update);
            }

            public void ForceStop()
            {
                if (_registered)
                    UpdateManager.RemoveUpdate(Update);
            }
        }

        /// <summary>
        /// Releasing the object deactivates it through OnReleasePrefab.
        /// </summary>
        private void Return(GameObject target)
        {
            _prefabsPool.Release(target);
            _activePrefabs.Remove(target);
        }
        
        private void Return(Scaler scaler)
        {
            _scalersPool.Release(scaler);
            _activeScalers.Remove(scaler);
        }
        #endregion
    }
}
