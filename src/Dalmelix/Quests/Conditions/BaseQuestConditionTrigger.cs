/*
 * Base component that ties a quest StageCondition asset to scene behaviour able to satisfy it. On
 * Start it fetches the quests manager and listens for stage start and completion: a stage whose
 * Conditions list holds this condition enables the trigger, and completing that stage disables it.
 * Enabling registers the trigger as a progress tracker on its quest, starts the subclass through
 * OnTriggerEnabled and highlights quest items. A subclass reports success with OnConditionMeet,
 * which submits the condition once and fires the callback event. IsEnabled and IsConditionMeet
 * together keep a met trigger from being enabled again.
 */
using Dalmelix.Managers;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

namespace Dalmelix.Quests.Conditions
{
    public abstract class BaseQuestConditionTrigger : MonoBehaviour, IQuestStageProgressTracker
    {
        [SerializeField] private StageCondition m_Condition;
        [SerializeField, Space]
        private List<QuestMarkedItems> m_AdditionalQuestMarkedItems = new List<QuestMarkedItems>();
        [SerializeField] private UnityEvent m_Setup;
        [SerializeField] private UnityEvent m_Callback;

        /// <summary>
        /// Quest items this trigger has marked, kept to avoid marking twice and to unmark them all
        /// on disable or completion.
        /// </summary>
        private readonly List<IQuestItem> _questItems = new List<IQuestItem>();
        private IQuestsManager _questsManager;
        private QuestProgressData _questProgressData;

        public StageCondition Condition => m_Condition;
        public IQuestsManager QuestsManager => _questsManager;
        public bool IsEnabled { get; set; }
        public bool IsConditionMeet { get; internal set; }

        protected virtual void Start()
        {
            GameplayManager.GetManager(out _questsManager);
            BindQuestStageListener();
        }

        protected virtual void OnEnable() { /* empty for usage in child classes */ }
        /// <summary>
        /// Only the subclass hook runs here, so IsEnabled and the progress-tracker registration
        /// stay as they were while the object is inactive.
        /// </summary>
        protected virtual void OnDisable() => OnTriggerDisabled();

        protected virtual void OnDestroy()
        {
            if (_questsManager == null) return;
            _questsManager.StageStarted -= OnStageStarted;
            _questsManager.StageCompleted -= OnStageCompleted;
        }

        /// <summary>
        /// Listeners live on the serialized m_Callback UnityEvent, so code subscribers and
        /// Inspector listeners fire together once the condition is met.
        /// </summary>
        public event UnityAction ConditionMeet
        {
            add => m_Callback.AddListener(value);
            remove => m_Callback.RemoveListener(value);
        }

        public abstract void OnTriggerEnabled();
        public abstract void OnTriggerDisabled();

        /// <summary>
        /// Enables the trigger while a stage holding its condition runs, and disables it when that
        /// stage completes. A loaded game's enabled triggers are enabled by their save type.
        /// </summary>
        protected void BindQuestStageListener()
        {
            if (_questsManager == null) return;

            _questsManager.StageStarted += OnStageStarted;
            _questsManager.StageCompleted += OnStageCompleted;

            // Outside loading, a condition already owned by a quest enables the trigger at once,
            // since its StageStarted event may have fired before this subscription.
            if (!GameplayManager.IsLoading && m_Condition != null && _questsManager.GetQuestByCondition(m_Condition) != null)
                TryEnable();
        }

        private void OnStageStarted(QuestStage stage)
        {
            if (m_Condition != null && stage.Conditions.Contains(m_Condition))
                TryEnable();
        }

        private void OnStageCompleted(QuestStage stage)
        {
            if (IsEnabled && m_Condition != null && stage.Conditions.Contains(m_Condition))
                Disable();
        }

        private void TryEnable()
        {
            // A met condition is never re-enabled, and an enabled one is not set up twice.
            if (!IsEnabled && !IsConditionMeet)
                Enable();
        }

        internal void Enable()
        {
            IsEnabled = true;
            // Enable is reachable from outside before Start has fetched the manager, so it is
            // fetched lazily here.
            _questsManager ??= GameplayManager.GetManager<IQuestsManager>();

            m_Setup?.Invoke();

            if (m_Condition != null)
            {
                // Null when no quest owns the condition; then no tracker is registered and
                // RequestProgressUpdate does nothing.
                _questProgressData = _questsManager.GetQuestByCondition(m_Condition);
                if (_questProgressData != null)
                {
                    _questProgressData.RegisterProgressTracker(this);
                }
            }

            OnTriggerEnabled();
            MarkAdditionalQuestItems();

            // Requested after registration so the quest recounts stage progress with this tracker
            // included.
            RequestProgressUpdate();
        }

        internal void Disable()
        {
            // Reverses Enable: leaves quest progress tracking, unmarks every item, then lets the
            // subclass unhook; IsConditionMeet is left unchanged.
            IsEnabled = false;

            if (_questProgressData is not null)
            {
                _questProgressData.UnregisterProgressTracker(this);
            }

            _questProgressData = null;
            ClearMarkedItems();
            OnTriggerDisabled();
        }

        public virtual void UpdateStageProgress(ref StageProgress progress)
        {
            // Each registered tracker adds one to the stage total and one to completed once met;
            // three triggers with two met give 2 of 3.
            progress.Total++;

            if (IsConditionMeet)
            {
                progress.Completed++;
            }
        }

        public void RequestProgressUpdate()
        {
            if (_questProgressData is not null)
            {
                _questProgressData.RequestStageProgressUpdate();
            }
        }

        public virtual void OverrideCondition(StageCondition condition) => m_Condition = condition;

        public virtual void OnConditionMeet() => OnConditionMeet(m_Condition);

        public virtual void OnConditionMeet(StageCondition condition)
        {
            // Repeat calls are ignored, so the condition is submitted and the callback fired at
            // most once per trigger instance.
            if (IsConditionMeet)
            {
                return;
            }

            IsConditionMeet = true;

            // Submit and update stage (if there's a valid condition)
            if (condition != null)
            {
                // Submitted before the callback, so listeners run after the quests manager has
                // been told.
                _questsManager.RequestQuestConditionCompleted(condition);
            }

            // Invoke quest completion callbacks
            m_Callback?.Invoke();

            ClearMarkedItems();
        }

        public void AddQuestItems(QuestMarkedItems questMarkedItems)
        {
            m_AdditionalQuestMarkedItems ??= new List<QuestMarkedItems>();

            if (!m_AdditionalQuestMarkedItems.Contains(questMarkedItems))
            {
                m_AdditionalQuestMarkedItems.Add(questMarkedItems);
            }
        }

        protected void MarkAsQuestItem(Component target) => MarkAsQuestItem(target.gameObject);
        protected void MarkAsQuestItem(GameObject target)
        {
            var questItems = target.GetComponents<IQuestItem>();
            foreach (var questItem in questItems)
            {
                if (!_questItems.Contains(questItem))
                {
                    questItem.MarkAsQuestItem(true);
                    _questItems.Add(questItem);
                }
            }
        }

        protected void MarkAsQuestItem(IEnumerable<GameObject> targets)
        {
            foreach (var target in targets)
            {
                MarkAsQuestItem(target);
            }
        }

        protected void MarkAsQuestItem(IEnumerable<Component> behaviours)
        {
            MarkAsQuestItem(behaviours.Select(x => x.gameObject));
        }

        protected void ClearMarkedItem(Component component) => ClearMarkedItem(component.gameObject);
        protected void ClearMarkedItem(GameObject target)
        {
            // Acts on the single IQuestItem TryGetComponent returns, and unmarks it only if this
            // trigger had marked it.
            if (target.TryGetComponent(out IQuestItem questItem))
            {
                if(_questItems.Remove(questItem))
                {
                    questItem.MarkAsQuestItem(false);
                }
            }
        }

        protected void ClearMarkedItems()
        {
            foreach (var item in _questItems)
            {
                // The Object cast uses Unity's null check, so items whose components were
                // destroyed are skipped rather than called.
                if (item as Object)
                {
                    item.MarkAsQuestItem(false);
                }
            }

            _questItems.Clear();
        }

        private void MarkAdditionalQuestItems()
        {
            foreach(var item in m_AdditionalQuestMarkedItems)
            {
                MarkAsQuestItem(item.QuestItems);
            }
        }
    }
}
