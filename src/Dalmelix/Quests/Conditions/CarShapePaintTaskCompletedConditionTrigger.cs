/*
 * Reports the condition when the paint-shape task tracker for a chosen slot completes. It also
 * adds that tracker's equality progress to the stage progress as 0 to 100 units. OnCarSetup picks
 * the tracker and hooks its state and progress events. Progress events only request a refresh, and
 * the numbers then come from UpdateStageProgress.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Shape Paint Task Completed")]
    public class CarShapePaintTaskCompletedConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField]
        public CarSlotIdentifier m_Slot;

        private ICarJobsModule m_jobsModule;
        private PaintShapeTaskTracker m_PaintShapeTracker;

        protected override void OnCarSetup()
        {
            Car.GetModule(out m_jobsModule);

            foreach (var tasks in m_jobsModule.TasksTrackers)
            {
                if (tasks is PaintShapeTaskTracker shape)
                {
                    // With m_Slot null, the first PaintShapeTaskTracker is taken; otherwise
                    // trackers whose paintable element has another identifier are skipped.
                    if (m_Slot != null && m_Slot != shape.PaintableElement.Identifier)
                    {
                        continue;
                    }

                    m_PaintShapeTracker = shape;
                    m_PaintShapeTracker.StateChanged += OnStateChanged;
                    m_PaintShapeTracker.ProgressUpdated += OnProgressChanged;
                    break;
                }
            }

            if (m_PaintShapeTracker == null)
            {
                Debug.LogError("Job has no Paint Shape Task Tracker!");
                return;
            }
        }

        public override void OnTriggerDisabled()
        {
            if (m_PaintShapeTracker != null)
            {
                m_PaintShapeTracker.StateChanged -= OnStateChanged;
                m_PaintShapeTracker.ProgressUpdated -= OnProgressChanged;
            }

            m_PaintShapeTracker = null;
        }

        public override void UpdateStageProgress(ref StageProgress progress)
        {
            if (m_PaintShapeTracker == null)
            {
                // Without a tracker, the stage still gains 100 total units and none completed.
                progress.Total += 100;

                return;
            }

            var compare = m_PaintShapeTracker.Comparer.GetCompareData();
            progress.Total += 100;
            // InverseLerp scales EqualProgress against MessEqualProgress and clamps it to 0..1,
            // then the result is floored; for example, MessEqualProgress 0.8 and EqualProgress 0.6
            // give 0.75, so 75 units.
            progress.Completed += Mathf.FloorToInt(Mathf.InverseLerp(0f, m_PaintShapeTracker.PaintShapeTask.MessEqualProgress, compare.EqualProgress) * 100f);
        }

        private void OnProgressChanged()
        {
            RequestProgressUpdate();
        }

        private void OnStateChanged(TaskState taskState)
        {
            // Reads the tracker's IsCompleted rather than the taskState argument.
            if (m_PaintShapeTracker.IsCompleted)
            {
                OnConditionMeet();
            }
        }
    }
}
