/*
 * Drives plough effects while active. Each tick raycasts from an origin point, and on ground
 * contact it runs dust particles, spawns pebbles and sometimes a potato once the object has moved
 * far enough, and paints decals at a fixed interval. SetActive and the enable callbacks register
 * and drop PlowingUpdate with the update manager.
 */
using System;
using Dalmelix.VehicleSystem;
using MELRALIX.Utility;
using PaintIn3D;
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Plough update runs only while SetActive(true) has registered it with the update manager;
    /// OnDisable drops that registration but leaves _isActive set, and OnEnable registers it
    /// again while _isActive is still set.
    /// </summary>
    public class PlowingBehaviour : MonoBehaviour
    {
        [SerializeField] private Raycaster _raycaster;
        [SerializeField] private Transform _raycastingOrigin;

        [SerializeField] private float _paintingDecalsDelay = 0.1f;

        [SerializeField] private CwPaintDecal[] _decals;
        [SerializeField] private RandomObjectSpawner[] _spawners;
        [SerializeField] private GameObject _potatoPrefab;
        [SerializeField] private Transform _potatoSpawnTransform;

        [SerializeField] private float _pebbleSpawnDistance = 0.25f;
        [SerializeField] private float _potatoSpawnDistance = 0.4f;
        [Range(0,1)]
        [SerializeField] private float _potatoSpawnChance = 0.5f;

        [SerializeField] private ParticleSystem _particles;
        
        private bool _isActive;
        /// <summary>
        /// Countdown to the next decal paint, started at the full delay in Awake.
        /// </summary>
        private float _paintDelay;
        
        /// <summary>
        /// Both start at the world origin, so the first hit more than a spawn distance away from it
        /// spawns at once.
        /// </summary>
        private Vector3 _lastPebbleSpawnPosition;
        private Vector3 _lastPotatoSpawnPosition;

        private void Awake()
        {
            _paintDelay = _paintingDecalsDelay;
        }

        private void OnEnable()
        {
            if (_isActive) PolymindGames.UpdateManager.AddUpdate(PlowingUpdate);
        }

        private void OnDisable()
        {
            if (_isActive) PolymindGames.UpdateManager.RemoveUpdate(PlowingUpdate);
        }

        public void SetActive(bool active)
        {
            if (active == _isActive) return;
            _isActive = active;

            if (active && isActiveAndEnabled)
                PolymindGames.UpdateManager.AddUpdate(PlowingUpdate);
            else if (!active)
                PolymindGames.UpdateManager.RemoveUpdate(PlowingUpdate);
        }

        private void PlowingUpdate(float delta)
        {
            _paintDelay -= Time.deltaTime;
            
            bool hasHit = _raycaster.Raycast(_raycastingOrigin.position, _raycastingOrigin.forward, out var hit);
            // Particles are started or stopped only when the hit state changes, so a running
            // system is not restarted every frame.
            if (hasHit && !_particles.isPlaying)
            {
                Debug.Log("PLaying!");
                _particles.Play();
            }
            else if (!hasHit && _particles.isPlaying)
            {
                Debug.Log("Stopping!");
                _particles.Stop();
            }

            if (hasHit)
            {
                Vector3 delta2 = transform.position - _lastPebbleSpawnPosition;
                // Comparing squared lengths avoids a square root: with 0.25 the threshold is
                // 0.0625, so moving 0.3 units spawns and moving 0.2 does not.
                if (delta2.sqrMagnitude > _pebbleSpawnDistance * _pebbleSpawnDistance)
                {
                    _lastPebbleSpawnPosition = transform.position;
                    
                    foreach (var spawner in _spawners)
                    {
                        // Every spawner receives the same ground hit point.
                        spawner.Spawn(hit.point);
                    }
                }
            }

            if (hasHit)
            {
                Vector3 delta2 = transform.position - _lastPotatoSpawnPosition;
                if (delta2.sqrMagnitude > _potatoSpawnDistance * _potatoSpawnDistance)
                {
                    // The position is recorded even if the roll below fails, so a failed roll
                    // still uses up that stretch of travel.
                    _lastPotatoSpawnPosition = transform.position;
                    
                    // Random.value lies in 0..1, so a chance of 0.5 spawns on about half the rolls
                    // and a chance of 1 always spawns.
                    if (UnityEngine.Random.value <= _potatoSpawnChance)
                    {
                        // Potatoes appear at the spawn transform rather than at the hit point.
                        Instantiate(_potatoPrefab, _potatoSpawnTransform.position, Quaternion.identity);
                    }
                }
            }

            if (_paintDelay <= 0)
            {
                // Adding instead of resetting keeps the overshoot: with a delay of 0.1 and 0.03 s
                // frames, the timer reaches -0.02 on the fourth frame and restarts at 0.08.
                _paintDelay += _paintingDecalsDelay;

                // The timer restarts even without a hit, so a missed paint is skipped rather than
                // delayed.
                if (hasHit)
                {
                    foreach (var decal in _decals)
                    {
                        // The decal rotation looks into the surface along the reversed normal.
                        decal.HandleHitPoint(false, 0, 1, 0, hit.point, Quaternion.LookRotation(-hit.normal));
                    }
                }
            }
        }
    }
}
