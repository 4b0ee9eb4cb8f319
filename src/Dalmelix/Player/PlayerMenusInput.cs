/*
 * Toggles the general menu panel whenever the bound menu action starts, and listens to the
 * action's started callback only while input is enabled.
 */
using Dalmelix.UI;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.InputSystem.Behaviours;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dalmelix.Player
{
    public class PlayerMenusInput : CharacterInputBehaviour
    {
        [SerializeField]
        private InputActionReference m_GeneralMenuToggle;

        protected override void OnInputEnabled()
        {
            // Register and unregister use the same method group, so the callback is matched on
            // removal.
            InputHelper.RegisterStarted(m_GeneralMenuToggle, OnToggleGeneralMenu);
        }

        protected override void OnInputDisabled()
        {
            InputHelper.UnregisterStarted(m_GeneralMenuToggle, OnToggleGeneralMenu);
        }

        protected override void OnBehaviourDisabled(ICharacter character)
        {
            // Disabling the behaviour unsubscribes as well.
            OnInputDisabled();
        }

        private void OnToggleGeneralMenu(InputAction.CallbackContext context)
        {
            GeneralPanelUI.Toggle();
        }
    }
}
