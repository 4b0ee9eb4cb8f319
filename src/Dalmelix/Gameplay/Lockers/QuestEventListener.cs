/*
 * Raises its trigger when the quests manager reports the configured stage starting or completing,
 * depending on the mode. It subscribes to both manager events on enable and ignores whichever one
 * does not match the mode.
 */
using Dalmelix.Managers;
using Dalmelix.Quests;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Gameplay.Lockers
{
    public class QuestEventListener : IEventListener
    {
        [SerializeField] private Mode _mode = default;
        [FormerlySerializedAs("_questStage")]
        [SerializeField] private QuestStage _stage = default;

        private IQuestsManager _questsManager = default;

        private void OnDisable()
        {
            DisableListener();
        }

        public override void OnEnabled()
        {
            // If no quests manager is available, nothing is subscribed and this listener never
            // fires.
            if (GameplayManager.TryGetManager(out _questsManager))
            {
                _questsManager.StageStarted += StageStarted;
                _questsManager.StageCompleted += StageCompleted;
            }
        }

        public override void OnDisabled()
        {
            if (_questsManager != null)
            {
                _questsManager.StageStarted -= StageStarted;
                _questsManager.StageCompleted -= StageCompleted;
            }

            _questsManager = null;
        }

        private void StageStarted(QuestStage stage)
        {
            if (_mode != Mode.StageStart)
                return;

            if (_stage == stage)
            {
                OnEventTriggered();
            }
        }

        private void StageCompleted(QuestStage stage)
        {
            // A completion is ignored in StageStart mode, just as a start is ignored in
            // StageComplete mode above.
            if (_mode != Mode.StageComplete)
                return;
            
            if (_stage == stage)
            {
                OnEventTriggered();
            }
        }

        /// <summary>
        /// Chooses which of the two manager events fires the trigger.
        /// </summary>
        private enum Mode
        {
            StageStart,
            StageComplete,
        }
    }
}
