/*
 * Shows what share of a car's task trackers are completed, as a whole percentage. Setup
 * unsubscribes from the previous jobs module, fetches the new car's module, subscribes to each
 * tracker and draws once. Each state change recounts all trackers and ignores the state passed in.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using TMPro;
using UnityEngine;

namespace Dalmelix.UI
{
	public class JobProgressUI : UIMonoBehaviour
	{
		[SerializeField] private TMP_Text _progressText;

		private ICarJobsModule _jobsModule;
		private JobData _job;

		protected override void OnDisable()
		{
			base.OnDisable();
			// Casting to UnityEngine.Object uses Unity's null check, so a destroyed module counts
			// as null.
			if ((Object)_jobsModule != null)
			{
				foreach (var tracker in _jobsModule.TasksTrackers)
					tracker.StateChanged -= OnTrackerStateChanged;
			}
		}

		public void Setup(JobData job)
		{
			if ((Object)_jobsModule != null)
			{
				foreach (var tracker in _jobsModule.TasksTrackers)
					tracker.StateChanged -= OnTrackerStateChanged;
			}

			_job = job;
			job.Car.GetModule(out _jobsModule);

			foreach (var tracker in _jobsModule.TasksTrackers)
				tracker.StateChanged += OnTrackerStateChanged;

			// The argument is unused; this call draws the initial value.
			OnTrackerStateChanged(TaskState.InProgress);
		}

		private void OnTrackerStateChanged(TaskState state)
		{
			if ((Object)_jobsModule == null)
				return;

			int total = 0;
			int completed = 0;
			foreach (var tracker in _jobsModule.TasksTrackers)
			{
				total ++;
				if (tracker.IsCompleted)
					completed++;
			}

			// With no trackers total is 0 and 0% is shown; otherwise 2 of 3 done gives 0.667,
			// shown as 67%.
			SetProgress(total > 0 ? Mathf.RoundToInt(Mathf.Clamp01((float)completed/total) * 100) : 0);
		}

		private void SetProgress(int progress)
		{
			_progressText.text = $"{progress}%";
		}
	}
}
