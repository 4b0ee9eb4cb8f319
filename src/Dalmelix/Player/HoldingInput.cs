/*
 * Keeps a table of three delegate handlers and registers them with the interactions input module
 * while input is enabled. It listens to the holding module's grab and drop events to track whether
 * the held object accepts use input. On each button phase the handlers check that reference before
 * falling back to the using module.
 */
using Dalmelix.Interactables;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.ItemSystem;
using PolymindGames.WieldableSystem;
using UnityEngine;

namespace Dalmelix.Player
{
    /// <summary>
    /// Routes the primary, secondary and drop buttons to the held object at priority
    /// _inputPriority; with nothing usable held, primary and secondary go to the using module.
    /// </summary>
    public class HoldingInput : CharacterInputBehaviour
    {
        [Header("Data")]
        [SerializeField]
        private int _inputPriority = 1;

        private IHoldingModule _holdingModule;
        private IInteractionsInputHandler _interactionsInputHandler;
        private IUseInputHandler _useInputHandler;
        private IUsingModule _usingModule;

        private System.Collections.Generic.Dictionary<InteractionAction, ActionInputHandler> _inputHandlers;

        protected override void OnBehaviourEnabled(ICharacter character)
        {
            // Modules are resolved once when the behaviour enables; the grab and drop
            // subscriptions are undone on disable.
            character.GetModule(out _holdingModule);
            character.GetModule(out _interactionsInputHandler);
            character.GetModule(out _usingModule);
            _holdingModule.OnGrab += OnGrab;
            _holdingModule.OnDrop += OnDrop;

            SetupHandlers();
        }

        private void SetupHandlers()
        {
            // The dictionary holds the exact handler instances passed to both Register and
            // Unregister, since the listener matches handlers by equality and ActionInputHandler
            // uses reference equality.
            _inputHandlers = new()
            {
                { InteractionAction.Primary, new(HandlePrimaryAction) },
                { InteractionAction.Secondary, new(HandleSecondaryAction) },
                { InteractionAction.Drop, new(HandleDropAction) },
            };
        }

        protected override void OnBehaviourDisabled(ICharacter character)
        {
            _holdingModule.OnGrab -= OnGrab;
            _holdingModule.OnDrop -= OnDrop;
        }

        protected override void OnInputEnabled()
        {
            foreach (var (action, handler) in _inputHandlers)
            {
                _interactionsInputHandler.Register(action, _inputPriority, handler);
            }
        }

        protected override void OnInputDisabled()
        {
            foreach (var (action, handler) in _inputHandlers)
            {
                _interactionsInputHandler.Unregister(action, handler);
            }
        }

        private void OnGrab(IHoldable holdable)
        {
            if (holdable == null) return;
            // A held object that does not implement IUseInputHandler sets this to null, so the
            // buttons fall through to the using module.
            _useInputHandler = holdable as IUseInputHandler;
        }

        private void OnDrop()
        {
            _useInputHandler = null;
        }

        private bool HandlePrimaryAction(UsePhase phase)
        {
            // The held object's answer decides whether the press is taken, so a rejected primary
            // press lets the listener try other registered handlers.
            return _useInputHandler != null ? _useInputHandler.Use(phase, UseAction.Primary) : Use(phase, InteractionAction.Primary);
        }

        private bool HandleSecondaryAction(UsePhase phase)
        {
            if (_useInputHandler != null)
            {
                // While a usable object is held, secondary always reports handled whatever Use
                // returns, so no other handler gets the press.
                _useInputHandler.Use(phase, UseAction.Secondary);
                return true;
            }

            return Use(phase, InteractionAction.Secondary);
        }

        /// <summary>
        /// The press and every held frame use the usable object (a looked-at jack raises or lowers
        /// a step per frame); the press is consumed only when something was used.
        /// </summary>
        private bool Use(UsePhase phase, InteractionAction action)
        {
            return phase != UsePhase.Cancel && _usingModule.Use(action);
        }

        private bool HandleDropAction(UsePhase phase)
        {
            // Only the press phase drops the object; Drop returns false when the held object
            // refuses, which leaves the press unhandled.
            return phase == UsePhase.Start && _holdingModule.Drop();
        }
    }
}
