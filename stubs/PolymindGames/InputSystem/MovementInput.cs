// Stand-in for PolymindGames' movement input (framework): passes Move to the character's movement controller while its input context lets it through.
using PolymindGames.MovementSystem;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PolymindGames.InputSystem.Behaviours
{
    public class MovementInput : CharacterInputBehaviour
    {
        [SerializeField] private InputActionReference m_MoveInput;

        private MovementController m_Movement;

        protected override void OnBehaviourEnabled(ICharacter character) => character.GetModule(out m_Movement);

        // The action stays enabled when the context turns this input off, as vehicles read it too.
        protected override void OnInputEnabled() => m_MoveInput.Enable();

        protected override void TickInput()
        {
            if (m_Movement != null)
                m_Movement.MoveInput = IsContextEnabled() ? m_MoveInput.action.ReadValue<Vector2>() : Vector2.zero;
        }
    }
}
