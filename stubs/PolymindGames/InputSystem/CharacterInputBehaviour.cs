// Stand-in for PolymindGames' CharacterInputBehaviour (framework): input behaviour of a character, on while its input context is active.
using UnityEngine;

namespace PolymindGames.InputSystem.Behaviours
{
    public enum UseAction
    {
        Primary = 0,
        Secondary = 1,
        Use = Primary,
        AltUse = Secondary
    }

    public abstract class CharacterInputBehaviour : MonoBehaviour
    {
        private Character m_Character;
        private bool m_BehaviourEnabled;
        private bool m_InputEnabled;

        private ICharacter Character => m_Character ??= GetComponentInParent<Character>(true);

        public bool IsContextEnabled()
        {
            InputContextGroup context = InputManager.ActiveContext;
            return context == null || context.Allows(GetType());
        }

        protected virtual void OnBehaviourEnabled(ICharacter character) { }

        protected virtual void OnBehaviourDisabled(ICharacter character) { }

        protected virtual void OnInputEnabled() { }

        protected virtual void OnInputDisabled() { }

        protected virtual void TickInput() { }

        internal void TryEnableBehaviour()
        {
            if (m_BehaviourEnabled || !isActiveAndEnabled || Character == null || !Character.IsInitialized)
                return;

            m_BehaviourEnabled = true;
            OnBehaviourEnabled(Character);
            InputManager.ContextChanged += OnContextChanged;
            OnContextChanged(InputManager.ActiveContext);
        }

        private void OnContextChanged(InputContextGroup context)
        {
            bool enable = m_BehaviourEnabled && IsContextEnabled();
            if (enable == m_InputEnabled)
                return;

            m_InputEnabled = enable;
            if (enable)
                OnInputEnabled();
            else
                OnInputDisabled();
        }

        private void OnEnable() => TryEnableBehaviour();

        private void Update()
        {
            if (m_BehaviourEnabled)
                TickInput();
        }

        private void OnDisable()
        {
            if (!m_BehaviourEnabled)
                return;

            InputManager.ContextChanged -= OnContextChanged;
            if (m_InputEnabled)
            {
                m_InputEnabled = false;
                OnInputDisabled();
            }

            m_BehaviourEnabled = false;
            OnBehaviourDisabled(Character);
        }
    }
}
