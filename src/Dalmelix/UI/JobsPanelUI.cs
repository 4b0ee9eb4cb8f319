/*
 * Lists the player's accepted jobs as pooled labels each time the panel is shown or refreshed, and
 * shows details for the job whose label is clicked. Refresh hides every pooled label, then reuses
 * or creates one label per accepted job from the jobs manager and selects the tracked job's label.
 * Clicking a label stores its job in m_ActiveJob. OpenRelatedQuest later reads m_ActiveJob to
 * switch to the quests tab and select that job's related quest.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.UI.Quests;
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
    public class JobsPanelUI : PanelUI
    {
        [Header("References")]
        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_JobsParent;

        [Space]
        [SerializeField]
        private DetailsLabelUI m_LabelPrefab;

        [Space]
        [SerializeField]
        private DetailedJobInfoUI m_JobInfo;

        [Space]
        [SerializeField]
        private LabelTabUI m_QuestsTab;

        [SerializeField]
        private QuestsPanelUI m_QuestsPanel;

        private readonly List<DetailsLabelUI> m_Spawned = new();

        private IJobsManager m_JobsManager;

        private JobData m_ActiveJob;


        protected override void ShowPanel()
        {
            Refresh();
            base.ShowPanel();
        }

        public override void Refresh()
        {
            // The manager is looked up on the first refresh and kept for later ones.
            if (m_JobsManager == null)
            {
                GameplayManager.GetManager(out m_JobsManager);
            }

            // Every label is hidden first so GetNextLabel can hand out inactive ones. Labels left
            // over from a longer earlier list stay hidden.
            foreach (DetailsLabelUI label in m_Spawned)
            {
                label.gameObject.SetActive(false);
            }

            int spawnCount = 0;
            IEnumerable<JobData> acceptedJobs = m_JobsManager.GetAcceptedJobs();
            JobData trackedJob = m_JobsManager.GetTrackedJob();
            foreach (JobData activeJob in acceptedJobs)
            {
                DetailsLabelUI label = GetNextLabel();
                // activeJob is the foreach variable, so each callback captures its own job.
                label.Setup(activeJob.Job, () => ShowJobInfo(activeJob));
                // Each label is put directly after m_JobsParent, which reverses the list order:
                // for jobs A then B, the order becomes parent, B, A.
                label.transform.SetSiblingIndex(m_JobsParent.GetSiblingIndex() + 1);
                if (activeJob == trackedJob)
                {
                    label.Select(true);
                }
                spawnCount++;
            }

            // With no accepted jobs, the details view is hidden so it does not keep showing a job
            // from an earlier refresh.
            if (spawnCount == 0)
            {
                m_JobInfo.Show(false);
            }
        }

        /// <summary>
        /// Does nothing until a job label has been clicked. Turning the tab on goes through its
        /// toggle, whose listener shows the tab's target panel, before the quest label is selected.
        /// </summary>
        public void OpenRelatedQuest()
        {
            if (m_ActiveJob == null)
                return;

            m_QuestsTab.IsOn = true;
            m_QuestsPanel.Select(m_ActiveJob.Job.RelatedQuest);
        }

        /// <summary>
        /// Returns the first inactive pooled label after reactivating it, or instantiates a new one
        /// under m_Content and adds it to the pool. The pool therefore grows only to the longest
        /// list shown so far.
        /// </summary>
        private DetailsLabelUI GetNextLabel()
        {
            for (var i = 0; i < m_Spawned.Count; i++)
            {
                DetailsLabelUI obj = m_Spawned[i];
                if (obj.gameObject.activeSelf) continue;

                obj.gameObject.SetActive(true);
                return obj;
            }

            DetailsLabelUI label = Instantiate(m_LabelPrefab, m_Content);
            label.gameObject.SetActive(true);
            m_Spawned.Add(label);
            return label;
        }

        /// <summary>
        /// Runs from a label's click callback. OpenRelatedQuest depends on m_ActiveJob being set
        /// here.
        /// </summary>
        private void ShowJobInfo(JobData jobData)
        {
            m_ActiveJob = jobData;
            m_JobInfo.Setup(jobData);
            m_JobInfo.Show();
        }
    }
}
