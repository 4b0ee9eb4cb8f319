/*
 * Shows one task's description and state styling. Setup binds an ITaskTracker. After that, state
 * changes swap the icon and colors from one of four configs, and progress or locale changes
 * re-read the description. The component raises its own StateChanged after applying a new state.
 * OnDisable drops the tracker subscriptions, so after re-enabling, Setup has to be called again.
 */
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;

namespace Dalmelix.UI
{
    public class TaskTrackerUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_Description;
        [SerializeField] private Image m_Icon;

        [Header("Configuration")]
        [SerializeField] private UITaskTrackerConfig m_InProgress;
        [SerializeField] private UITaskTrackerConfig Completed;
        [SerializeField] private UITaskTrackerConfig MessCompleted;
        [SerializeField] private UITaskTrackerConfig Failed;

        private ITaskTracker m_TaskTracker;

        public event UnityAction StateChanged;

        /// <summary>
        /// The last state applied by TaskStateChanged, readable by StateChanged listeners.
        /// </summary>
        public TaskState State { get; private set; }

        private void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;

            if (m_TaskTracker != null)
            {
                m_TaskTracker.StateChanged -= TaskStateChanged;
                m_TaskTracker.ProgressUpdated -= UpdateProgressDescription;
            }

            // Cleared so a later Setup starts fresh; OnLocaleChanged skips the update while no
            // tracker is set.
            m_TaskTracker = null;
        }

        public void Setup(ITaskTracker tracker)
        {
            m_TaskTracker = tracker;
            m_Description.text = m_TaskTracker.GetTaskDescription();

            m_TaskTracker.StateChanged += TaskStateChanged;
            m_TaskTracker.ProgressUpdated += UpdateProgressDescription;

            // Applies the current state immediately; when it already equals State, which starts as
            // default(TaskState), nothing is restyled and no event fires.
            TaskStateChanged(m_TaskTracker.CurrentState);
        }

        private void UpdateProgressDescription()
        {
            m_Description.text = m_TaskTracker.GetTaskDescription();
        }

        private void TaskStateChanged(TaskState state)
        {
            // Repeated notifications of the same state do nothing, so StateChanged listeners only
            // hear real transitions.
            if (State == state)
                return;

            // A state outside the four cases leaves the styling unchanged but is still stored and
            // reported.
            switch (state)
            {
                case TaskState.InProgress:
                    SetConfig(m_InProgress);
                    break;
                case TaskState.Completed:
                    SetConfig(Completed);
                    break;
                case TaskState.MessCompleted:
                    SetConfig(MessCompleted);
                    break;
                case TaskState.Failed:
                    SetConfig(Failed);
                    break;
            }

            State = state;
            StateChanged?.Invoke();
            // The description is re-read after each real state change, so text and styling are
            // refreshed together.
            UpdateProgressDescription();
        }

        private void SetConfig(UITaskTrackerConfig config)
        {
            m_Icon.sprite = config.Icon;
            m_Icon.color = config.IconColor;
            m_Description.color = config.DescriptionColor;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            if (m_TaskTracker == null)
                return;

            m_Description.text = m_TaskTracker.GetTaskDescription();
        }
    }
}
