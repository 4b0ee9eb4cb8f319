/*
 * Shows the job that the jobs manager currently tracks and keeps its mess indicator current. A
 * tracked-job change to a different job hides the old panel, then sets up the new one unless it is
 * null, so null just hides. SetupPanel fills the sub-views, forces an immediate layout rebuild so
 * sizes are correct at once, and subscribes to the car's mess module. HidePanel undoes that and
 * destroys all children of the task content.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
	public class JobProgressPanelUI : PlayerUIBehaviour
	{
		[Space]
		[SerializeField] private PanelUI m_Panel;

		[Space]
		[SerializeField] private JobTitleUI m_Title;
		[SerializeField] private JobProgressUI m_Progress;
		[SerializeField] private JobCarUI m_Car;
		[SerializeField] private JobTasksTrackersInfoUI m_Trackers;
		[SerializeField] private MessIndicatorUI m_MessIndicator;

		[Space]
		[SerializeField] private RectTransform m_TasksContent;
		[SerializeField] private LayoutGroup m_RootLayoutGroup;

		private JobData m_JobsData;
		private IJobsManager m_JobsManager;
		private ICarMessModule m_CarMessModule;

		protected override void OnAttachment()
		{
			base.OnAttachment();
			GameplayManager.GetManager(out m_JobsManager);
			m_JobsManager.OnTrackedJobChanged += OnTrackedJobChanged;
		}
		protected override void OnDetachment()
		{
			base.OnDetachment();
			if (m_JobsManager != null)
				m_JobsManager.OnTrackedJobChanged -= OnTrackedJobChanged;

			if (m_CarMessModule != null)
				m_CarMessModule.OnMessUpdated -= UpdateMessPanel;
			m_CarMessModule = null;
			m_JobsManager = null;
		}

		private void OnTrackedJobChanged(JobData data)
		{
			if (data == m_JobsData)
				return;
			if (m_JobsData != null)
				HidePanel();
			if (data != null && data != m_JobsData)
				SetupPanel(data);
		}

		public void SetupPanel(JobData jobsData)
		{
			m_JobsData = jobsData;

			m_Title.Setup(jobsData.Job);
			m_Car.Setup(jobsData.Job);
			m_Trackers.Setup(jobsData);
			m_MessIndicator.Setup(jobsData.Job.Mess);
			m_Progress.Setup(jobsData);

			m_Panel.Show(show: true);

			LayoutRebuilder.ForceRebuildLayoutImmediate(m_RootLayoutGroup.transform as RectTransform);

			m_CarMessModule = jobsData.Car.GetModule<ICarMessModule>();
			m_CarMessModule.OnMessUpdated += UpdateMessPanel;
		}
		private void HidePanel()
		{
			// Only called when m_JobsData is set, which SetupPanel pairs with subscribing
			// m_CarMessModule.
			m_CarMessModule.OnMessUpdated -= UpdateMessPanel;
			m_CarMessModule = null;
			m_JobsData = null;
			m_Panel.Show(show: false);
			// Clears the task content so the next job's trackers do not stack on the old ones.
			for (int i = m_TasksContent.childCount - 1; i >= 0; i--)
				Destroy(m_TasksContent.GetChild(i).gameObject);
		}

		private void UpdateMessPanel()
		{
			// Recomputes the whole mess on each update and shows its total.
			var mess = m_CarMessModule.CalculateMess();
			m_MessIndicator.SetMess(mess.GetTotal());
		}

		protected override void OnLocaleChanged()
		{
			if (!m_Panel.IsVisible)
				return;

			m_Title.Setup(m_JobsData.Job);
		}
	}
}
