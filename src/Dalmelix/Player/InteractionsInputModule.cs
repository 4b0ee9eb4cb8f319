/*
 * Maps the primary, secondary and drop input actions to listeners, and lets other behaviours
 * register handlers on them with a priority. Each input tick runs every listener. A press offers
 * the Start phase to handlers in the priority list's order until one accepts. That handler alone
 * then gets Hold while the button stays down, and gets Cancel on release or when the action is
 * disabled. Listeners are created lazily on first enable or registration, and disabling input
 * cancels any active handler.
 */
using System.Collections.Generic;
using MELRALIX.Utility;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dalmelix.Player
{
    public class InteractionsInputModule : CharacterInputBehaviour, IInteractionsInputHandler
    {
        [SerializeField]
        private InputActionReference _inputPrimary;

        [SerializeField]
        private InputActionReference _inputSecondary;

        [SerializeField]
        private InputActionReference _dropInput;

        /// <summary>
        /// One listener per InteractionAction, all three created together.
        /// </summary>
        private readonly Dictionary<InteractionAction, InputActionListener> _listeners = new();

        public void Register(InteractionAction action, int priority, IInputHandler handler)
        {
            GetListener(action).RegisterInput(priority, handler);
        }

        public void Unregister(InteractionAction action, IInputHandler handler)
        {
            GetListener(action).UnregisterInput(handler);
        }

        protected override void TickInput()
        {
            foreach (var listener in _listeners.Values)
            {
                listener.TickInput();
            }
        }

        protected override void OnBehaviourEnabled(ICharacter character)
        {
            // A registration from another behaviour may already have created the listeners through
            // GetListener.
            if (_listeners.Count == 0)
            {
                SetupListeners();
            }
        }

        protected override void OnBehaviourDisabled(ICharacter character)
        {
            // Disabling the behaviour also disables input, which cancels any held action.
            OnInputDisabled();
        }

        protected override void OnInputEnabled()
        {
            foreach (var (_, listener) in _listeners)
            {
                listener.EnableInput();
            }
        }

        protected override void OnInputDisabled()
        {
            foreach (var (_, listener) in _listeners)
            {
                listener.DisableInput();
            }
        }

        private void SetupListeners()
        {
            if (_listeners.Count == 0)
            {
                _listeners.Add(InteractionAction.Primary, new InputActionListener(this, _inputPrimary));
                _listeners.Add(InteractionAction.Secondary, new InputActionListener(this, _inputSecondary));
                _listeners.Add(InteractionAction.Drop, new InputActionListener(this, _dropInput));
            }
        }

        private InputActionListener GetListener(InteractionAction action)
        {
            if (_listeners.Count == 0)
            {
                SetupListeners();
            }

            return _listeners[action];
        }

        /// <summary>
        /// Holds the handlers for one input action and tracks which of them owns the current press.
        /// </summary>
        private class InputActionListener
        {
            private readonly InputActionReference _action;
            private readonly IInteractionsInputHandler _interactionsHandler;

            private IInputHandler _activeHandler;
            private readonly PriorityList<IInputHandler> _handlers = new();

            public InputActionListener(IInteractionsInputHandler interactionsHandler, InputActionReference action)
            {
                _action = action;
                _interactionsHandler = interactionsHandler;
            }

            public bool IsEnabled { get; set; }

            public void RegisterInput(int priority, IInputHandler handler)
            {
                // Registering a handler that is already present is ignored, so its first priority
                // stays.
                if (_handlers.Contains(handler)) return;
                _handlers.Add(priority, handler);
            }

            public void UnregisterInput(IInputHandler handler)
            {
                _handlers.Remove(handler);

                // A handler removed in the middle of a press receives Cancel, so it sees the press
                // end.
                if (_activeHandler != null && _activeHandler.Equals(handler))
                {
                    _activeHandler.HandleInput(UsePhase.Cancel);
                    _activeHandler = null;
                }
            }

            public void EnableInput()
            {
                IsEnabled = true;
                InputHelper.Enable(_action);
            }

            public void DisableInput()
            {
                IsEnabled = false;
                InputHelper.TryDisable(_action);

                if (_activeHandler != null)
                {
                    _activeHandler.HandleInput(UsePhase.Cancel);
                    _activeHandler = null;
                }
            }

            public void TickInput()
            {
                if (IsEnabled == false) return;

                // triggered is checked first, so on the press frame handlers get Start and no
                // Hold.
                if (_action.action.triggered)
                {
                    foreach (var handler in _handlers)
                    {
                        // A handler returning false lets the next one try; if none accepts, the
                        // press has no owner and later Hold phases go nowhere.
                        if (handler.HandleInput(UsePhase.Start) == false) continue;

                        _activeHandler = handler;
                        break;
                    }
                }
                else if (_action.action.ReadValue<float>() > 0.001f)
                {
                    // Any value above 0.001 counts as held, so analog inputs also send Hold every
                    // frame.
                    _activeHandler?.HandleInput(UsePhase.Hold);
                }
                else if (_action.action.WasReleasedThisFrame() || _action.action.enabled == false)
                {
                    // Reached on release or when the action itself is disabled; the owner gets
                    // Cancel once and ownership is cleared.
                    if (_activeHandler != null)
                    {
                        _activeHandler.HandleInput(UsePhase.Cancel);
                    }

                    _activeHandler = null;
                }
            }
        }
    }
}
