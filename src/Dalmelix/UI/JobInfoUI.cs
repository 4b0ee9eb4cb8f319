/*
 * Shows the offer for one job in a modal panel and passes the player's accept or reject choice to
 * the jobs manager. The static Show reaches the attached instance and does nothing if none is
 * attached. ShowInternal fills the sub-views, opens the panel and pushes cursor unlock, input
 * context, menu context and an escape callback. HidePanel pops all of these again, so escape
 * closes the panel without accepting or rejecting.
 */
using Dalmelix.Jobs;
using Dalmelix.Managers;
using MELRALIX.UI;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Dalmelix.UI
{
	public class JobInfoUI : PlayerUIBehaviour
	{
		private static JobInfoUI _instance;

		[SerializeField] private InputContextGroup m_InputContext;
		[SerializeField] private UIContextGroup m_MenuContext;

		[Space]
		[SerializeField] private JobTitleUI m_Title;
		[SerializeField] private JobCustomerUI m_Customer;
		[SerializeField] private JobSalaryUI m_Salary;
		[SerializeField] private JobTasksInfoUI m_Tasks;
		[SerializeField] private Image m_CustomerSuspiciousness;

		[Space]
		[SerializeField] private ExtendedButton m_AcceptButton;
		[SerializeField] private Transform m_GarageOccupied;
		[SerializeField] private ExtendedButton m_RejectButton;
		[SerializeField] private InputActionReference m_AcceptInput;

		[Space]
		[SerializeField] private PanelUI m_Panel;

		private Job m_Job;

		private IJobsManager m_JobsManager;

		public static void Show(Job job)
		{
			if (_instance != null)
				_instance.ShowInternal(job);
		}

		#region Setup / Cleanup
		protected override void OnAttachment()
		{
			_instance = this;

			m_AcceptButton.onClick.AddListener(OnAcceptJob);
			m_RejectButton.onClick.AddListener(OnRejectJob);
		}
		protected override void OnDetachment()
		{
			// The static reference is cleared only while it still points here, so detaching an
			// older instance after a newer one attached leaves the newer one reachable.
			if (_instance == this)
				_instance = null;
			m_AcceptButton.onClick.RemoveListener(OnAcceptJob);
			m_RejectButton.onClick.RemoveListener(OnRejectJob);
			InputHelper.UnregisterPerfomed(m_AcceptInput, OnAcceptJobInput);
		}
		#endregion

		#region Panel
		private void ShowInternal(Job job)
		{
			m_Job = job;

			m_Title.Setup(m_Job);
			m_Customer.Setup(m_Job);
			m_Salary.Setup(m_Job);
			m_Tasks.Setup(m_Job);
			m_CustomerSuspiciousness.sprite = job.Mess.View;

			m_Panel.Show(true);
			CursorLocker.AddCursorUnlocker(this);
			InputManager.PushContext(m_InputContext);
			PlayerUIManager.PushContext(m_MenuContext);
			InputManager.PushEscapeCallback(HidePanel);

			// Story jobs cannot be rejected, so their reject button is hidden.
			m_RejectButton.gameObject.SetActive(!m_Job.IsStoryJob);

			// Unregistering first keeps a single handler when the panel is shown again.
			InputHelper.UnregisterPerfomed(m_AcceptInput, OnAcceptJobInput);
			InputHelper.RegisterPerformed(m_AcceptInput, OnAcceptJobInput);

			// While the garage is occupied, accepting is blocked and the occupied notice is shown
			// instead.
			bool isOccupied = GarageStateChecker.Instance.IsGarageOccupied();
			m_AcceptButton.interactable = !isOccupied;
			m_GarageOccupied.gameObject.SetActive(isOccupied);
		}
		private void OnAcceptJobInput(InputAction.CallbackContext obj)
		{
			OnAcceptJob();
		}

		private void OnAcceptJob()
		{
			// The accept input stays registered after HidePanel, so this check ignores it while
			// the panel is hidden.
			if (!m_Panel.IsVisible)
				return;

			// With no jobs manager the job is neither accepted nor rejected, but the panel still
			// closes.
			if (GameplayManager.TryGetManager<IJobsManager>(out IJobsManager manager))
				manager.AcceptJob(m_Job, fade: true);

			HidePanel();
		}
		private void OnRejectJob()
		{
			if (GameplayManager.TryGetManager<IJobsManager>(out IJobsManager manager))
				manager.RejectJob(m_Job, fade: true);

			HidePanel();
		}

		private void HidePanel()
		{
			InputManager.PopEscapeCallback(HidePanel);
			CursorLocker.RemoveCursorUnlocker(this);
			InputManager.PopContext(m_InputContext);
			PlayerUIManager.PopContext(m_MenuContext);
			m_Panel.Show(false);
		}
		#endregion
	}
}
