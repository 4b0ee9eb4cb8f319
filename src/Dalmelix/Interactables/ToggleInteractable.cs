/*
 * Models an interactable with an on or off state. Awake initializes the toggle actions, and Start
 * applies the serialized state to them. Each interaction flips the state through SetState, which
 * does nothing when the state is unchanged. Otherwise SetState runs OnActivated or OnDeactivated
 * on each action, fires OnEnabled or OnDisabled, raises StateChanged and refreshes the hover
 * display. LoadState only sets the state and calls Set on the actions, with no events.
 */
using System.Collections.Generic;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Interactable with an on/off state: each interaction flips it; listeners and toggle actions
    /// hear only real changes, and LoadState applies a state without animation.
    /// </summary>
    public class ToggleInteractable : ExtendedInteractable, IStateInteractable
    {
        [SerializeField] private bool m_IsActive;
        [SerializeReference] private List<IToggleAction> m_Actions = new();

        public UnityEvent OnEnabled = new();
        public UnityEvent OnDisabled = new();

        public bool IsActive => m_IsActive;

        public event UnityAction<bool> StateChanged;

        protected override void Awake()
        {
            base.Awake();

            foreach (var action in m_Actions)
                action?.Initialize(gameObject);
        }

        /// <summary>
        /// Start runs after every Awake, so the actions are already initialized when they get the
        /// first state.
        /// </summary>
        protected virtual void Start()
        {
            foreach (var action in m_Actions)
                action?.Set(m_IsActive);
        }

        public override void HandleInteraction(ICharacter character)
        {
            // The state is flipped before the base handling, so the base code and its listeners
            // already see the new state.
            SetState(!m_IsActive);
            base.HandleInteraction(character);
        }

        public void SetState(bool isActive)
        {
            // Setting the current state again fires no action and no event.
            if (m_IsActive == isActive)
                return;

            m_IsActive = isActive;

            foreach (var action in m_Actions)
            {
                if (action == null) continue;
                if (isActive) action.OnActivated();
                else action.OnDeactivated();
            }

            if (isActive) OnEnabled?.Invoke();
            else OnDisabled?.Invoke();

            StateChanged?.Invoke(isActive);
            // The hover display is refreshed so any state-dependent prompt matches the new state.
            RequestHoverStateUpdate();
        }

        public void LoadState(bool isActive)
        {
            m_IsActive = isActive;

            // Set applies the state directly, and no OnActivated, OnDeactivated or UnityEvent
            // fires when a state is loaded.
            foreach (var action in m_Actions)
                action?.Set(isActive);

            RequestHoverStateUpdate();
        }
    }
}
