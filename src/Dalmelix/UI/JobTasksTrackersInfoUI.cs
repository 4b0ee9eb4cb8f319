/*
 * Shows a car's job task trackers. Setup clears the content, reads the trackers from the car's
 * jobs module and lays them out through the progress builder chain, adding a missing-parts tracker
 * as the custom panel of the configured group. For each resulting rect that carries a
 * TaskTrackerUI, its StateChanged is forwarded as TrackersChanged, so listeners get a single event
 * for a change in any tracker.
 */
using System.Collections.Generic;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI
{
    public class JobTasksTrackersInfoUI : UIMonoBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private JobProgressInfoBuilder m_Builder;

        [SerializeField]
        private TaskGroup m_MissingPartsGroup;

        [SerializeField]
        private MissingPartTrackerUI m_MissingPartsTrackerUI;

        public event UnityAction TrackersChanged;

        private JobData m_Data;
        /// <summary>
        /// Rects returned by the last Build; they are only read inside Setup to hook tracker
        /// events.
        /// </summary>
        private IEnumerable<RectTransform> m_TrackersRects;

        public void Setup(JobData data)
        {
            ClearContent();
            m_Data = data;
            var jobsModule = m_Data.Car.GetModule<Vehicles.ICarJobsModule>();
            // The missing-parts tracker is instantiated into the content and set up while the
            // chain is assembled, because its rect is passed in as that group's panel.
            m_TrackersRects = m_Builder.GetBuilder()
                .SetTasksTrackers(jobsModule.TasksTrackers)
                .SetContent(m_Content)
                .AddCustomPanel(m_MissingPartsGroup, GetMissingPartsTracker(data))
                .Build();
            foreach (var tracker in m_TrackersRects)
            {
                if (tracker.TryGetComponent<TaskTrackerUI>(out var taskTrackerUI))
                {
                    taskTrackerUI.StateChanged += OnTrackerStateChanged;
                }
            }
        }

        private void OnTrackerStateChanged()
        {
            TrackersChanged?.Invoke();
        }

        private RectTransform GetMissingPartsTracker(JobData data)
        {
            var missingPartTracker = Instantiate(m_MissingPartsTrackerUI, m_Content);
            missingPartTracker.Setup(data);
            return missingPartTracker.GetComponent<RectTransform>();
        }

        private void ClearContent()
        {
            for (int i = m_Content.childCount - 1; i >= 0; i--)
            {
                Destroy(m_Content.GetChild(i).gameObject);
            }
        }
    }
}
