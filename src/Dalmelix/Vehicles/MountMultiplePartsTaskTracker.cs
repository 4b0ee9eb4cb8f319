/*
 * Tracks a task that needs several car part slots filled and mounted, judging them together
 * against the number of slot identifiers in the task. Slots named in the task are collected from
 * the structure module at start and whenever one registers later, and are dropped when they
 * unregister. Attach, detach and mount-state events of those slots all lead to ValidateState,
 * which also raises ProgressUpdated so that the mounted-part count in the description stays
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles {

	[Serializable]
	public class MountMultiplePartsTaskTracker : ITaskTracker {

		#region Publics
		
		public static MountMultiplePartsTaskTracker Empty => new MountMultiplePartsTaskTracker();
		
		#endregion
		#region Fields


		/// <summary>
		/// Slots currently tracked; this can hold fewer entries than there are identifiers while a
		/// named slot is not registered on the car.
		/// </summary>
		private List<CarPartSlot> _slots = new List<CarPartSlot>();
		private ICarStructureModule _structureModule;

		/// <summary>
		/// Slot identifiers from the task; their count is the target that every completion check
		/// compares against.
		/// </summary>
		private List<CarSlotIdentifier> _identifiers;
		private long m_TaskRefId;
		private ScriptableValueRange m_QualityRange;

		#endregion

		#region Constructor

		private MountMultiplePartsTaskTracker() : base(null, null) {}

		public MountMultiplePartsTaskTracker(Dalmelix.Jobs.Task task, Car car) : base(task, car) {
			Initialize();
		}
		
		private void Initialize() {
			m_QualityRange = Game.Instance.Database.Settings.CarPartsQualityRange;
			
			Car.GetModule(out _structureModule);
			if (Task is MountMultiplePartTask castedTask) {
				_identifiers = castedTask.Parts;
			}
			// Existing slots are picked up now; the duplicate check in OnSlotRegistered keeps a
			// slot from being added twice if its event also fires.
			foreach (CarSlotIdentifier identifier in _identifiers) {
				if (_structureModule.TryGetSlot(identifier, out CarPartSlot slot)) {
					OnSlotRegistered(slot);
				}
			}
			_structureModule.OnSlotRegistered += OnSlotRegistered;
			_structureModule.OnSlotUnregistered += OnSlotUnregistered;
		}

		public override string GetTaskDescription() {
			var castedTask = Task as MountMultiplePartTask;
			
			// Returns null when the task is not a MountMultiplePartTask.
			return castedTask?.GetProgressDescription(GetMountedPartsAmount());
		}

		private int GetMountedPartsAmount() {
			int amount = 0;
			foreach (CarPartSlot slot in _slots) {
				// A part with just one holder mounted already counts toward progress.
				if (slot.IsOccupied && slot.IsAnyHolderMounted()) {
					amount++;
				}
			}
			return amount;
		}
		
		#endregion

		#region Callbacks

		private void OnSlotRegistered(CarPartSlot slot) {
			// Only slots named by the task are taken, and a slot already in the list is ignored.
			if (_identifiers.Contains(slot.Identifier) && !_slots.Contains(slot)) {
				_slots.Add(slot);
				slot.OnPartAttached += OnSlotPartAttached;
				slot.OnPartDetached += OnSlotPartDetached;
				if (slot.IsOccupied) {
					OnSlotPartAttached(slot.CarPart);
				}
				else {
					ValidateState();
				}
			}
		}

		private void OnSlotUnregistered(CarPartSlot slot) {
			// Remove returns false for slots this tracker never took, so unrelated slots are
			// ignored.
			if (_slots.Remove(slot)) {
				slot.OnPartAttached -= OnSlotPartAttached;
				slot.OnPartDetached -= OnSlotPartDetached;
				if (slot.IsOccupied) slot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
				ValidateState();
			}
		}
		
		private void OnSlotPartAttached(CarPartBehaviour carPart) {
			carPart.HoldersModule.OnMountStateChanged += ValidateState;
			ValidateState();
		}
		
		private void OnSlotPartDetached(CarPartBehaviour carPart) {
			carPart.HoldersModule.OnMountStateChanged -= ValidateState;
			ValidateState();
		}

		#endregion

		#region Validation

		/// <summary>
		/// Counts are compared against the identifier count. All fully mounted is Completed, or
		/// MessCompleted if any part scores below zero; all at least partly mounted is
		/// MessCompleted; some part placed but short of that is Failed; nothing placed is
		/// InProgress. With three identifiers and three parts placed, two fully and one partly
		/// mounted, the result is MessCompleted; one part placed alone gives Failed.
		/// </summary>
		protected override void ValidateState() {
			int occupiedAmount = _slots.Count(x => x.IsOccupied);
			int mountedAmount = _slots.Count(x => x.IsOccupied && x.IsMounted());
			int anyMountedAmount = _slots.Count(x => x.IsOccupied && x.IsAnyHolderMounted());

            if (mountedAmount == _identifiers.Count) {
	            SetState(_slots.Any(x => m_QualityRange.EvaluateQuality(x.CarPart.Quality) < 0f) 
		            ? TaskState.MessCompleted 
		            : TaskState.Completed
	            );
            }
            else if (anyMountedAmount == _identifiers.Count) {
	            SetState(TaskState.MessCompleted);
            }
            else if (occupiedAmount > 0) {
	            SetState(TaskState.Failed);
            }
            else {
	            SetState(TaskState.InProgress);
            }
            // Raised on every validation so that the mounted-part count refreshes even when the
            // state does not change.
            OnProgressChanged();
		}
		
		#endregion

		public override void Dispose() {
			base.Dispose();
			
			// Only the part currently in each slot can be detached from here.
			foreach (CarPartSlot slot in _slots) {
				slot.OnPartAttached -= OnSlotPartAttached;
				slot.OnPartDetached -= OnSlotPartDetached;
				if (slot.IsOccupied) slot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
			}

			if (_structureModule != null) {
				_structureModule.OnSlotRegistered -= OnSlotRegistered;
				_structureModule.OnSlotUnregistered -= OnSlotUnregistered;
			}
		}
		
		#region ES3 Loading
		
		public void LoadState(TaskState state, long taskRefId) {
			// Set directly rather than through SetState, so loading raises no event and plays no
			// sound.
			CurrentState = state;
			m_TaskRefId = taskRefId;
		}
		
		public override void LoadInitialize(Car car, Dalmelix.Jobs.Job job) {
			Car = car;
			// If the saved task id is not found in the job, no slots are collected and the tracker
			// stays idle.
			if (job.TryGetTask(m_TaskRefId, out Dalmelix.Jobs.Task task)) {
				Task = task;
				Initialize();
				ValidateState();
			}
		}
		
		#endregion
	}

}
