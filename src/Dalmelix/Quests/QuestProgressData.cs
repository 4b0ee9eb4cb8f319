/*
 * Holds one accepted quest's runtime progress: its current stage, a working copy of that stage's
 * conditions, free-form data keyed by string, and the registered progress trackers. SetupStage
 * resets the copy and the trackers for a new stage. Each completed condition is removed from the
 * copy, and the stage counts as done once the copy is empty. GetStageProgress combines all
 * trackers into one StageProgress value, and RequestStageProgressUpdate only raises an event.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Dalmelix.Quests
{
    [Serializable]
    public class QuestProgressData
    {
        public event UnityAction StageProgressUpdated;

        /// <summary>
        /// These fields are excluded from serialization. Conditions starts null, so
        /// IsStageCompleted and HasCondition need SetupStage to have run first.
        /// </summary>
        [NonSerialized] public Quest Quest;
        [NonSerialized] public QuestStage Stage;
        [NonSerialized] public List<Dalmelix.Quests.Conditions.StageCondition> Conditions;
        public Dictionary<string, object> AdditionalData { get; } = new Dictionary<string, object>();

        private List<IQuestStageProgressTracker> _progressTrackers = new List<IQuestStageProgressTracker>();

        public QuestProgressData(Quest quest)
        {
            this.Quest = quest;
        }

        /// <summary>
        /// A stage with an empty condition list counts as done as soon as SetupStage runs.
        /// </summary>
        public bool IsStageCompleted => this.Conditions.Count == 0;

        public bool HasCondition(Dalmelix.Quests.Conditions.StageCondition condition)
        {
            return this.Conditions.Contains(condition);
        }

        public bool OnConditionCompleted(Dalmelix.Quests.Conditions.StageCondition condition)
        {
            // Returns false when the condition is not in the copy. A repeated or unrelated
            // completion then changes nothing, and the caller skips the stage check.
            return this.Conditions.Remove(condition);
        }

        public StageProgress GetStageProgress()
        {
            // Starts at 0 of 0, which is invalid. Each tracker adjusts the value by ref in
            // registration order, so with no trackers the result stays invalid.
            var stageProgress = StageProgress.Default;

            foreach (var progressTracker in this._progressTrackers) {
                progressTracker.UpdateStageProgress(ref stageProgress);
            }

            return stageProgress;
        }

        public void SetupStage(QuestStage stage)
        {
            // A repeat call for the same stage returns here, so its setup actions do not run twice
            // and removed conditions are not restored.
            if (this.Stage == stage)
                return;

            this._progressTrackers.Clear();
            this.Stage = stage;
            // This is a copy, so removing conditions never alters the stage asset's own list.
            this.Conditions = new List<Dalmelix.Quests.Conditions.StageCondition>(stage.Conditions);
            this.Stage.Setup();
        }

        public void RegisterProgressTracker(IQuestStageProgressTracker progressTracker)
        {
            if (!this._progressTrackers.Contains(progressTracker)) {
                _progressTrackers.Add(progressTracker);
            }
        }

        public void UnregisterProgressTracker(IQuestStageProgressTracker progressTracker)
        {
            this._progressTrackers.Remove(progressTracker);
        }

        public void RequestStageProgressUpdate()
        {
            this.StageProgressUpdated?.Invoke();
        }

        public void SetAdditionalData(string id, object value)
        {
            this.AdditionalData[id] = value;
        }
    }
}
