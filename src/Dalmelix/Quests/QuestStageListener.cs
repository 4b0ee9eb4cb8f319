/*
 * Scene component that raises its OnStarted or OnCompleted UnityEvent when the quests manager
 * starts or completes one chosen stage. If GameplayManager is already initialized it subscribes
 * right away. Otherwise it waits for the Initialized event to subscribe to the manager's stage
 * events.
 */
using Dalmelix.Managers;
using Dalmelix.Quests;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests
{
    public class QuestStageListener : MonoBehaviour
    {
        public UnityEvent OnStarted = new UnityEvent();
        public UnityEvent OnCompleted = new UnityEvent();
        [SerializeField] private QuestStage m_Stage;

        private IQuestsManager m_QuestsManager;

        private void Awake()
        {
            if (GameplayManager.IsInitialized) {
                this.Setup();
            } else {
                GameplayManager.Initialized += this.Setup;
            }
        }

        /// <summary>
        /// Unsubscribes from the manager's stage events and clears the reference, so a second call
        /// does nothing.
        /// </summary>
        private void OnDisable()
        {
            if (m_QuestsManager != null) {
                m_QuestsManager.StageStarted -= OnStageStarted;
                m_QuestsManager.StageCompleted -= OnStageCompleted;
            }

            m_QuestsManager = null;
        }

        private void OnDestroy()
        {
            // Removes a pending Initialized handler in case the object is destroyed before
            // GameplayManager finishes initializing.
            GameplayManager.Initialized -= this.Setup;
        }

        private void Setup()
        {
            // Detaching first keeps Setup from running again when it was reached through the
            // Initialized event.
            GameplayManager.Initialized -= this.Setup;

            if (GameplayManager.TryGetManager<IQuestsManager>(out m_QuestsManager)) {
                m_QuestsManager.StageStarted += OnStageStarted;
                m_QuestsManager.StageCompleted += OnStageCompleted;
            }
        }

        private void OnStageStarted(QuestStage stage)
        {
            // The manager raises stage events for every quest, so only the stage assigned in the
            // inspector triggers the UnityEvent.
            if (m_Stage == stage)
                OnStarted?.Invoke();
        }

        private void OnStageCompleted(QuestStage stage)
        {
            if (m_Stage == stage)
                OnCompleted?.Invoke();
        }
    }
}
