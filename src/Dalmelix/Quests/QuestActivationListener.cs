/*
 * Raises `QuestActivated` whenever the quests manager requests activation of the quest assigned to
 * `_quest`. It subscribes to the manager once the gameplay manager is initialized, either at once
 * or through the `Initialized` event, and removes that subscription on disable.
 */
using Dalmelix.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests
{
    public class QuestActivationListener : MonoBehaviour
    {
        [SerializeField]
        private Quest _quest;

        private IQuestsManager _questsManager;

        public Quest Quest
        {
            get { return _quest; }
            set { _quest = value; }
        }
        
        public QuestEvent QuestActivated = new QuestEvent();
    
        // This code is necessary so the event can show in the inspector
        [System.Serializable] public class QuestEvent : UnityEvent<Quest> {}
        
        private void OnEnable()
        {
            // If the manager is already initialized, subscription happens immediately; otherwise
            // it is deferred until the event fires.
            if (GameplayManager.IsInitialized)
            {
                GameplayManagerInitialized();
            }
            else
            {
                GameplayManager.Initialized += GameplayManagerInitialized;
            }
        }

        private void OnDisable()
        {
            // Also covers being disabled before initialization finished, so a late `Initialized`
            // event cannot subscribe a disabled listener.
            GameplayManager.Initialized -= GameplayManagerInitialized;

            if (_questsManager != null)
            {
                _questsManager.QuestActivateRequested -= OnQuestActivated;
            }

            _questsManager = null;
        }

        private void GameplayManagerInitialized()
        {
            // Unsubscribes itself so that one enable leads to one manager subscription, even if
            // `Initialized` fires again.
            GameplayManager.Initialized -= GameplayManagerInitialized;
            
            GameplayManager.GetManager(out _questsManager);

            _questsManager.QuestActivateRequested += OnQuestActivated;
        }
        
        private void OnQuestActivated(Quest quest)
        {
            // Compares by reference. A quest assigned through the `Quest` setter applies to the
            // next request without resubscribing.
            if(_quest == quest)
            {
                QuestActivated?.Invoke(quest);
            }
        }
    }
}
