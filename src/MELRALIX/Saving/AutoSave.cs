using Dalmelix.Managers;
using Dalmelix.Quests;
using UnityEngine;

namespace MELRALIX.Saving
{
    /// <summary>
    /// Saves into the auto save slot when a selected trigger happens, at most once per cooldown.
    /// A trigger during the cooldown, or while saving is not allowed, waits and saves when it can.
    /// </summary>
    public class AutoSave : MonoBehaviour
    {
        [SerializeField] private AutoSaveTrigger _triggers = AutoSaveTrigger.Any;
        [SerializeField] private float _cooldown = 300f;

        private float _lastSaveTime = float.NegativeInfinity;
        private bool _pending;
        private IJobsManager _jobsManager;
        private IQuestsManager _questsManager;

        /// <summary>
        /// Seconds until the next auto save may run; 0 when ready.
        /// </summary>
        public float RemainingCooldown => Mathf.Max(0f, _lastSaveTime + _cooldown - Time.time);

        private void OnEnable()
        {
            if (GameplayManager.IsInitialized)
                Subscribe();
            else
                GameplayManager.Initialized += Subscribe;
        }

        private void OnDisable()
        {
            GameplayManager.Initialized -= Subscribe;

            if (_jobsManager != null)
                _jobsManager.OnJobCompleted -= OnJobCompleted;

            if (_questsManager != null)
                _questsManager.QuestCompleted -= OnQuestCompleted;
        }

        private void Subscribe()
        {
            GameplayManager.Initialized -= Subscribe;

            if (GameplayManager.TryGetManager(out _jobsManager))
                _jobsManager.OnJobCompleted += OnJobCompleted;

            if (GameplayManager.TryGetManager(out _questsManager))
                _questsManager.QuestCompleted += OnQuestCompleted;
        }

        private void OnJobCompleted(JobData job) => Request(AutoSaveTrigger.JobCompleted);

        private void OnQuestCompleted(Quest quest) => Request(AutoSaveTrigger.QuestCompleted);

        private void Request(AutoSaveTrigger trigger)
        {
            if ((_triggers & trigger) != 0)
                _pending = true;
        }

        private void Update()
        {
            if (!_pending || RemainingCooldown > 0f)
                return;

            SaveManager saveManager = Game.Instance.SaveManager;

            if (!saveManager.IsSavingAllowed)
                return;

            _pending = false;
            _lastSaveTime = Time.time;
            saveManager.Save(saveManager.AutoSaveSlot);
        }
    }
}
