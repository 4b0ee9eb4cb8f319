/*
 * Routes the primary interaction action and a scroll action to the character's grabbing handler.
 * The primary handler is created when the behaviour is enabled, and it is registered at
 * _inputPriority only while input is enabled. A Performed phase starts a grab and a Stopped phase
 * releases it. Scroll input rotates the held object.
 */
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.InputSystem;

public class GrabbingInput : CharacterInputBehaviour
{
    [Header("Data")]
    [SerializeField] private int _inputPriority = 1;

    [SerializeField] private InputActionReference _scrollInput;

    private IGrabbingHandler _grabingHandler;
    private ActionInputHandler _inputHandler;
    private IInteractionsInputHandler _interactionsInputHandler;

    protected override void OnBehaviourEnabled(ICharacter character)
    {
        character.GetModule(out _grabingHandler);
        character.GetModule(out _interactionsInputHandler);

        _inputHandler = new ActionInputHandler(HandleInput);
    }

    private bool HandleInput(UsePhase phase)
    {
        if (phase == UsePhase.Performed)
            _grabingHandler.StartGrabbing();
        else if (phase == UsePhase.Stopped)
            _grabingHandler.StopGrabbing();

        // Reports whether an object is held once this phase has been handled.
        return _grabingHandler.IsHolding;
    }

    protected override void OnBehaviourDisabled(ICharacter character)
    {
        // Only the scroll callback is removed here; the primary registration is removed in
        // OnInputDisabled.
        InputHelper.UnregisterPerfomed(_scrollInput, HandleRotation);
    }

    protected override void OnInputEnabled()
    {
        _interactionsInputHandler.Register(InteractionAction.Primary, _inputPriority, _inputHandler);
        InputHelper.RegisterPerformed(_scrollInput, HandleRotation);
    }

    protected override void OnInputDisabled()
    {
        _interactionsInputHandler.Unregister(InteractionAction.Primary, _inputHandler);
        InputHelper.UnregisterPerfomed(_scrollInput, HandleRotation);
    }

    private void HandleRotation(InputAction.CallbackContext ctx)
    {
        if (!_grabingHandler.IsHolding)
            return;

        // Passes the raw scroll value; Rotate scales it by the handler's rotate factor.
        _grabingHandler.Rotate(ctx.ReadValue<float>());
    }
}
