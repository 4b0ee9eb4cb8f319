/*
 * Tracks a car-cleaning task by asking the car body module what fraction of dirt has been cleaned
 * and mapping that fraction to a task state. The body module calls ValidateState through the
 * update registered for DirtCleaned, and Dispose removes that registration.
 */
using System;
using Dalmelix.Jobs;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles {

	[Serializable]
	public class ClearCarTaskTracker : ITaskTracker {
		
		#region Publics
		
		public static ClearCarTaskTracker Empty => new ClearCarTaskTracker();
	
		#endregion
		#region Fields

		private ICarBodyModule m_CarBodyModule;
		private long m_TaskRefId;
		
		#endregion
		#region Constructor
		
		private ClearCarTaskTracker() : base(null, null) { }

		public ClearCarTaskTracker(Task task, Car car) : base(task, car) {
			Initialize();
		}
		
		private void Initialize() {
			m_CarBodyModule = Car.GetModule<ICarBodyModule>();
			m_CarBodyModule.RegisterUpdate(PaintableProperty.DirtCleaned, ValidateState);
		}

		#endregion

		#region Validation
		
		protected override void ValidateState() {
			// Until the body module reports a change, the state stays as it was at creation or
			// load.
			if (!m_CarBodyModule.HasChanged(PaintableProperty.DirtCleaned)) return;
			
			float valueAmount = m_CarBodyModule.CalculateNormalizedAmount(PaintableProperty.DirtCleaned);
			// Nothing cleaned is InProgress, everything cleaned is Completed, and any fraction in
			// between, such as 0.6, is MessCompleted; Approximately absorbs float rounding at both
			// ends.
			if (Mathf.Approximately(0f, valueAmount)) {
				SetState(TaskState.InProgress);
			}
			else if (Mathf.Approximately(1f, valueAmount)) {
				SetState(TaskState.Completed);
			}
			else {
				SetState(TaskState.MessCompleted);
			}
		}

		#endregion
		
		#region Dispose

		public override void Dispose() {
			base.Dispose();

			if (m_CarBodyModule != null) {
				m_CarBodyModule.UnregisterUpdate(PaintableProperty.DirtCleaned, ValidateState);
			}
			// Cleared so that a second Dispose skips the unregister.
			m_CarBodyModule = null;
		}
		
		#endregion
		
		#region ES3 Loading
		
		public void LoadState(TaskState state, long taskRefId) {
			CurrentState = state;
			m_TaskRefId = taskRefId;
		}
		
		public override void LoadInitialize(Car car, Dalmelix.Jobs.Job job) {
			Car = car;
			if (job.TryGetTask(m_TaskRefId, out Task task)) {
				Task = task;
				Initialize();
				ValidateState();
			}
		}

		#endregion
	}

}
