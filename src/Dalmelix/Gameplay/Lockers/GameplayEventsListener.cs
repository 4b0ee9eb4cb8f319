/*
 * Connects one event listener to the triggers collected in Awake: when the listener fires, every
 * trigger runs and then OnTriggered is invoked. On gameplay setup it enables itself once if it is
 * enabled on start, and it records StartTriggered so a restored save does not repeat that.
 * IsActive and StartTriggered are the flags its Easy Save type persists, and Reset registers this
 * component with the required ES3AutoSave.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.Lockers
{
    [RequireComponent(typeof(ES3AutoSave))]
    public class GameplayEventsListener : MonoBehaviour
    {
        [SerializeField] private bool _enabledOnStart = true;
        [SerializeField, SelectBehaviour] private IEventListener _eventListener = default;
        /// <summary>
        /// When set, the listener disables itself after its first trigger.
        /// </summary>
        [SerializeField] private bool _singleTimeTrigger = default;
        public UnityEvent OnTriggered = default;

        private List<IGameplayEventsTrigger> _triggers = default;
        public bool IsActive { get; set; }
        public bool StartTriggered { get; set; }


        #region - Unity Calls -

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the setup callback still arrives
            // while the object is disabled.
            GameplayManager.SetupFinished += SetupState;
            _triggers = UnityExtensions.GetComponentsInFirstChildren<IGameplayEventsTrigger>(gameObject);
        }

        private void OnDisable()
        {
            DisableListener();
        }

        private void OnDestroy()
        {
            GameplayManager.SetupFinished -= SetupState;
        }

        #endregion

        #region - Callbacks -

        private void SetupState()
        {
            if (_enabledOnStart && StartTriggered == false)
            {
                StartTriggered = true;
                EnableListener();
            }
        }

        #endregion

        #region - Main Methods -

        public void EnableListener()
        {
            // The guard stops Trigger from being subscribed twice when both setup and a load
            // enable the listener.
            if (IsActive) return;
            IsActive = true;
            _eventListener.Trigger += Trigger;
            _eventListener.EnableListener();
        }

        public void DisableListener()
        {
            IsActive = false;
            _eventListener.Trigger -= Trigger;
            _eventListener.DisableListener();
        }

        private void Trigger()
        {
            foreach (IGameplayEventsTrigger trigger in _triggers)
            {
                trigger.Trigger();
            }

            OnTriggered?.Invoke();
            if (_singleTimeTrigger)
            {
                DisableListener();
            }
        }

        private void Reset()
        {
            // An editor reset adds this component to the auto-saver's list, at most once, so its
            // flags are saved.
            if (TryGetComponent(out ES3AutoSave saver))
            {
                if (!saver.componentsToSave.Contains(this))
                {
                    saver.componentsToSave.Add(this);
                }
            }
        }

        #endregion
    }
}
