/*
 * Locker that adds its locker object to the jobs manager's spawn locker when the effective state
 * is true and removes it when false; inverse flips the state. The manager is fetched in Awake and
 * OnEnable and cleared on disable.
 */
using UnityEngine;
using PolymindGames;
using Dalmelix.Managers;

namespace Dalmelix.Gameplay.Lockers
{
    [AddComponentMenu("Lockers/Jobs Spawn Locker")]
    public class JobsSpawnLocker : IStateLocker
    {
        [SerializeField] private bool _inverseValue = default;
        [SerializeField] private GameObject _locker = default;

        private IJobsManager _jobsManager = default;
        
        private void Awake()
        {
            // Falls back to this GameObject when no locker object is assigned.
            if (!_locker)
            {
                _locker = gameObject;
            }
            
            _jobsManager = GameplayManager.GetManager<IJobsManager>();
        }

        public override void Set(bool state)
        {
            // With no jobs manager, as while disabled, Set does nothing.
            if (_jobsManager == null)
                return;
            
            // Example: with inverse on, Set(false) adds the locker.
            if (_inverseValue ? !state : state)
            {
                _jobsManager.SpawnLocker.AddLocker(_locker);
            }
            else
            {
                _jobsManager.SpawnLocker.RemoveLocker(_locker);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _jobsManager = GameplayManager.GetManager<IJobsManager>();
        }

        private void OnDisable()
        {
            // Removes this entry on disable, so no locker is left behind. The manager reference is
            // cleared, so Set does nothing until the component is enabled again.
            _jobsManager?.SpawnLocker.RemoveLocker(_locker);
            _jobsManager = null;
        }
    }
}
