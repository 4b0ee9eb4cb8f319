/*
 * Job detail panel. Setup fills each child widget from a JobData, computes the car's mess once,
 * sends its total to the indicator and its breakdown to the details view, and sets the track
 * button from the jobs manager. Pressing track marks the job as tracked and disables the button
 * until the next Setup. The jobs manager is looked up in Start, so Setup relies on Start having
 * run.
 */
using Dalmelix.Managers;
using Dalmelix.Mess;
using Dalmelix.UI.Quests;
using Dalmelix.Vehicles;
using MELRALIX.UI;
using PolymindGames.UISystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    public class DetailedJobInfoUI : PanelUI
    {
        [SerializeField] private JobTitleUI m_Title = null!;
        [SerializeField] private JobCustomerUI m_Customer = null!;
        [SerializeField] private JobCarUI m_Car = null!;
        [SerializeField] private JobSalaryUI m_Salary = null!;
        [SerializeField] private JobTasksTrackersInfoUI m_Tasks = null!;
        [SerializeField] private JobProgressUI m_Progress = null!;
        
        [SerializeField] private MessIndicatorUI m_Mess = null!;
        [SerializeField] private MessDetailsInfoUI m_MessDetails = null!;

        [SerializeField] private ExtendedButton m_TrackButton = null!;
        [SerializeField] private TMP_Text m_TrackedButtonText = null!;
        [SerializeField] private GameObject m_MessWarrningMessage = null!;

        [Space]
        [SerializeField] private RectTransform m_RelatedQuestHolder = null!;
        [SerializeField] private TMP_Text m_RelatedQuestTitle = null!;
        [SerializeField] private QuestMarkIconUI m_RelatedQuestMark = null!;

        [Space]
        [SerializeField] private LocalizedString m_TrackLocalizedString = null!;
        [SerializeField] private LocalizedString m_TrackedLocalizedString = null!;

        private JobData m_JobData = null!;
        private IJobsManager m_JobsManager = null!;

        /// <summary>
        /// Registered once in Awake, so repeated Setup calls never stack listeners.
        /// </summary>
        private void Awake() => m_TrackButton.onClick.AddListener(OnTrackingChanged);

        protected override void Start()
        {
            base.Start();
            m_JobsManager = GameplayManager.GetManager<IJobsManager>();
        }

        public void Setup(JobData jobData)
        {
            m_JobData = jobData;

            MessData messData = jobData.Car.GetModule<ICarMessModule>().CalculateMess();
            
            m_Title.Setup(jobData.Job);
            m_Customer.Setup(jobData.Job);
            m_Car.Setup(jobData.Job);
            m_Salary.Setup(jobData.Job);
            m_Tasks.Setup(jobData);
            m_Progress.Setup(jobData);

            m_Mess.Setup(jobData.Job);
            m_Mess.SetMess(messData.GetTotal());

            m_MessDetails.Setup(messData);

            // The button is usable only for a job other than the tracked one. Its label follows
            // the button state and shows the tracked text when the button is disabled.
            m_TrackButton.interactable = jobData != m_JobsManager.GetTrackedJob();
            m_TrackedButtonText.text = m_TrackButton.interactable
                ? m_TrackLocalizedString.GetLocalizedString()
                : m_TrackedLocalizedString.GetLocalizedString();

            // The title and mark are set only when the job has a related quest; otherwise the
            // holder is hidden and keeps its old contents out of view.
            m_RelatedQuestHolder.gameObject.SetActive(jobData.Job.RelatedQuest != null);

            if (jobData.Job.RelatedQuest != null)
            {
                m_RelatedQuestTitle.text = jobData.Job.RelatedQuest.Title;
                m_RelatedQuestMark.Set(jobData.Job.RelatedQuest);
            }

            // The warning uses JobData's own check rather than the total computed above.
            m_MessWarrningMessage.SetActive(jobData.HasTooMuchMess());
        }

        private void OnTrackingChanged()
        {
            // The button and label change at once, before the manager call.
            m_TrackButton.interactable = false;
            m_TrackedButtonText.text = m_TrackedLocalizedString.GetLocalizedString();
            m_JobsManager.SetTrackedJob(m_JobData);
        }
    }
}
