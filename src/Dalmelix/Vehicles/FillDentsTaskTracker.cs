/*
 * Tracks a dent-filling task from the car body module's normalized DentsFilled amount, checked
 * again whenever the body module reports an update for that property. Saved trackers come back
 * through Empty and LoadState and are wired to the car in LoadInitialize.
 */
using System;
using Dalmelix.Jobs;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles {

	[Serializable]
	public class FillDentsTaskTracker : ITaskTracker {
		#region Publics

		public static FillDentsTaskTracker Empty => new FillDentsTaskTracker();
    
		#endregion
		#region Fields

		private ICarBodyModule m_CarBodyModule;
		private long m_TaskRefId;

		#endregion
		#region Constructor

		private FillDentsTaskTracker() : base(null, null) {}

		public FillDentsTaskTracker(Task task, Car car) : base(task, car) {
			Initialize();
		}

		private void Initialize() {
			m_CarBodyModule = Car.GetModule<ICarBodyModule>();
			m_CarBodyModule.RegisterUpdate(PaintableProperty.DentsFilled, ValidateState);
		}
		
		#endregion

		#region Validation
		
		protected override void ValidateState() {
			// A body without the DentsFilled property has nothing to fill, so the task counts as
			// Completed even before the change check.
			if (!m_CarBodyModule.Has(PaintableProperty.DentsFilled)) {
				SetState(TaskState.Completed);
				return;
			}
			
			if (!m_CarBodyModule.HasChanged(PaintableProperty.DentsFilled)) return;
		
			float valueAmount = m_CarBodyModule.CalculateNormalizedAmount(PaintableProperty.DentsFilled);
			// Fully filled is Completed, untouched is InProgress, and a partial fill such as 0.5
			// is MessCompleted.
			if (Mathf.Approximately(1f, valueAmount)) {
				SetState(TaskState.Completed);
			}
			else if (Mathf.Approximately(0f, valueAmount)) {
				SetState(TaskState.InProgress);
			}
			else {
				SetState(TaskState.MessCompleted);
			}
		}
		#endregion

		public override void Dispose() {
			base.Dispose();

			if (m_CarBodyModule != null) {
				// Stops the body module from calling ValidateState after disposal.
				m_CarBodyModule.UnregisterUpdate(PaintableProperty.DentsFilled, ValidateState);
			}
		}

		#region ES3 Loading

		public void LoadState(TaskState state, long taskRefId) {
			// Assigned directly rather than through SetState, so loading raises no event and plays
			// no sound.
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
