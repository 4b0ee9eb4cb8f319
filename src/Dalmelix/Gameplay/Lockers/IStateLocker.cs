/*
 * Base for components that apply a boolean state through Set. A default state is applied once on
 * gameplay setup, and a trigger state is applied whenever Trigger is called as an
 * IGameplayEventsTrigger. StartTriggered records that the default was applied and is the flag Easy
 * Save persists, so the default is not reapplied after a load.
 */
using UnityEngine;
using PolymindGames;
using Dalmelix.Managers;

namespace Dalmelix.Gameplay.Lockers
{
    [RequireComponent(typeof(ES3AutoSave))]
    public abstract class IStateLocker : MonoBehaviour, IGameplayEventsTrigger
    {
        [SerializeField] private bool _triggerOnStart = false;
        [SerializeField] private bool _defaultState = default;
        [SerializeField] private bool _triggerState = default;

        public bool StartTriggered { get; set; }

        protected virtual void OnEnable()
        {
            GameplayManager.SetupFinished += SetupDefaultState;
        }
        
        private void OnDestroy()
        {
            GameplayManager.SetupFinished -= SetupDefaultState;
        }

        protected virtual void SetupDefaultState()
        {
            // Only the first setup applies the default; a later setup, or a StartTriggered
            // restored as true, skips it.
            if (_triggerOnStart && StartTriggered == false)
            {
                StartTriggered = true;
                Set(_defaultState);
            }
        }

        public abstract void Set(bool state);

        public void Trigger()
        {
            Set(_triggerState);
        }

        #region - Editor -

        private void ValidateDefaultState()
        {
            if (_triggerOnStart)
            {
                // Example: a default state of false gives a trigger state of true, so a trigger
                // flips the start state.
                _triggerState = !_defaultState;
            }
        }

        private void Reset()
        {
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
