/*
 * Shows the return screen for one job, taken from the given Job or else from the tracked job, and
 * fills it through the customer, title, salary, tasks and mess child views. Whether the job is
 * ready to complete decides which button set is shown. When it is not ready, a message names the
 * first failing check. Opening pushes input and menu contexts, an escape callback and a cursor
 * unlocker, and HidePanel pops all four. Completing, confirming a cancel and escape all lead to
 * HidePanel.
 */
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.Mess;
using Dalmelix.Vehicles;
using MELRALIX.UI;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
	public class JobReturnUI : PlayerUIBehaviour
	{
		[SerializeField]
		private InputContextGroup m_InputContext;

		[SerializeField]
		private UIContextGroup m_MenuContext;

		[Space]
		[SerializeField]
		private JobCustomerUI m_Customer;

		[SerializeField]
		private JobTitleUI m_Title;

		[SerializeField]
		private JobSalaryUI m_Salary;

		[SerializeField]
		private JobTasksTrackersInfoUI m_Tasks;

		[SerializeField]
		private MessIndicatorUI m_Mess;

		[Space]
		[SerializeField]
		private RectTransform m_CompleteButtonsContainer;

		[SerializeField]
		private RectTransform m_IncompleteButtonsContainer;

		[SerializeField]
		private ExtendedButton[] m_CancelButtons;

		[SerializeField]
		private TMP_Text m_MessageText;

		[SerializeField]
		private PanelUI m_MessagePanel;

		[Space]
		[SerializeField]
		private PanelUI m_Panel;

		[SerializeField]
		private UIConfirmPanel m_ConfirmPanel;

		[Space]
		[SerializeField]
		private LocalizedString m_TasksNotCompletedMessage;

		[SerializeField]
		private LocalizedString m_MessBlockingMessage;

		[SerializeField]
		private LocalizedString m_JobCompleteLockedMessage;

		[SerializeField]
		private LocalizedString m_OtherProblemMessage;

		/// <summary>
		/// Most recently attached panel; RequestPanel does nothing without one.
		/// </summary>
		private static JobReturnUI m_Instance;

		private IJobsManager m_JobsManager;

		private JobData m_JobData;

		protected override void OnAttachment()
		{
			m_Instance = this;
		}

		protected override void OnDetachment()
		{
			if (m_Instance == this)
				m_Instance = null;
		}

		public static void RequestPanel(Job targetJob = null)
		{
			if (m_Instance == null)
			{
				return;
			}

			m_Instance.Show(targetJob);
		}

		public void Show(Job targetJob = null)
		{
			// The jobs manager is fetched on the first Show and reused. CompleteActiveJob and the
			// cancel callbacks rely on a Show having run first.
			if (m_JobsManager == null)
			{
				m_JobsManager = GameplayManager.GetManager<IJobsManager>();
			}

			if (targetJob == null)
			{
				m_JobData = m_JobsManager.GetTrackedJob();
			}
			else
			{
				m_JobsManager.TryGetJobData(targetJob, out m_JobData);
			}

			// Returns before any context is pushed when no job data was found, so HidePanel has
			// nothing to pop.
			if (m_JobData == null)
			{
				return;
			}

			Setup(m_JobData);

			m_Panel.Show();

			var isCompleted = m_JobsManager.IsJobReadyToComplete(m_JobData);

			m_CompleteButtonsContainer.gameObject.SetActive(isCompleted);
			m_IncompleteButtonsContainer.gameObject.SetActive(!isCompleted);

			m_MessagePanel.Show(!isCompleted);

			if (!isCompleted)
			{
				var message = GetProblemMessage(m_JobsManager, m_JobData.Job);
				SetMessage(message);
			}

			InputManager.PushContext(m_InputContext);
			InputManager.PushEscapeCallback(OnEscapePressed);
			PlayerUIManager.PushContext(m_MenuContext);
			CursorLocker.AddCursorUnlocker(this);
		}

		private string GetProblemMessage(IJobsManager jobsManager, Job job)
		{
			// Checks run in priority order: unfinished tasks, then mess blocking, then the
			// complete lock. Anything else gets the generic message.
			if (!m_JobData.AreTasksCompleted())
			{
				return m_TasksNotCompletedMessage.GetLocalizedString();
			}

			if (m_JobData.IsMessBlocked())
			{
				return m_MessBlockingMessage.GetLocalizedString();
			}

			if (m_JobsManager.CompleteLocker.IsLocked(job))
			{
				return m_JobCompleteLockedMessage.GetLocalizedString();
			}

			return m_OtherProblemMessage.GetLocalizedString();
		}

		public void CompleteActiveJob()
		{
			// Completes using the job's own ShowResultPanel setting, then closes this screen.
			m_JobsManager.CompleteJob(m_JobData, new JobCompleteConfig(m_JobData.Job.ShowResultPanel, true));
			HidePanel();
		}

		public void CancelActiveJob()
		{
			// The main panel is hidden but its contexts stay pushed while the confirm panel is
			// open; both confirm and reject return through this class, and the confirm hides itself after either.
			m_Panel.Show(false);
			m_ConfirmPanel.Show(new UIConfirmPanel.Config(OnConfirmJobCancelation, OnRejectJobCancelation, true));
		}

		private void Setup(JobData data)
		{
			m_Customer.Setup(data.Job);
			m_Title.Setup(data.Job);
			m_Salary.Setup(data.Job);
			m_Tasks.Setup(data);
			m_Mess.Setup(data.Job);

			foreach (var button in m_CancelButtons)
			{
				// Story jobs hide every cancel button.
				button.gameObject.SetActive(!data.Job.IsStoryJob);
			}

			// The mess meter shows the total mess computed by the car's mess module.
			var carMessModule = data.Car.GetModule<ICarMessModule>();
			var carMess = carMessModule.CalculateMess();

			m_Mess.SetMess(carMess.GetTotal());
		}

		private void SetMessage(string message)
		{
			m_MessagePanel.Show();
			m_MessageText.text = message;
		}

		private void OnConfirmJobCancelation()
		{
			m_JobsManager.CancelJob(m_JobData);
			HidePanel();
		}

		private void OnRejectJobCancelation()
		{
			m_Panel.Show();
		}

		private void OnEscapePressed()
		{
			// With the confirm panel open, escape returns to the main panel and pushes this
			// handler again so the next escape is handled here. Otherwise it closes the screen.
			if (m_ConfirmPanel.IsActive)
			{
				m_ConfirmPanel.Hide();
				m_Panel.Show();
				InputManager.PushEscapeCallback(OnEscapePressed);
			}
			else
			{
				HidePanel();
			}
		}

		private void HidePanel()
		{
			m_Panel.Show(false);
			InputManager.PopEscapeCallback(OnEscapePressed);
			InputManager.PopContext(m_InputContext);
			PlayerUIManager.PopContext(m_MenuContext);
			CursorLocker.RemoveCursorUnlocker(this);
		}
	}
}
