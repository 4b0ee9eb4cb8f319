/*
 * Enables an input action while input is enabled and sends each performed press to the character's
 * slurs module. The module is looked up when the behaviour is enabled. If no module is found,
 * presses do nothing.
 */
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.InputSystem.Behaviours;
using UnityEngine;
using UnityEngine.InputSystem;

public class SlursInput : CharacterInputBehaviour
{
    [SerializeField] private InputActionReference _slursInput;

    private ISlursModule _slursModule;

    protected override void OnBehaviourEnabled(ICharacter character)
    {
        _slursModule = character.GetModule<ISlursModule>();
    }

    protected override void OnInputEnabled()
    {
        InputHelper.Enable(_slursInput);
        InputHelper.RegisterPerformed(_slursInput, OnSlur);
    }

    protected override void OnInputDisabled()
    {
        // Reverses OnInputEnabled by disabling the action and removing the callback.
        InputHelper.TryDisable(_slursInput);
        InputHelper.UnregisterPerfomed(_slursInput, OnSlur);
    }

    private void OnSlur(InputAction.CallbackContext context)
    {
        if (_slursModule != null)
            _slursModule.Slur();
    }
}
