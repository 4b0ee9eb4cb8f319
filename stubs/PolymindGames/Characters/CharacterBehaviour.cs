// Stand-in for PolymindGames' CharacterBehaviour (framework): a character module's base with enable/disable hooks run once the character is initialized.
using UnityEngine;

namespace PolymindGames
{
    public abstract class CharacterBehaviour : MonoBehaviour
    {
        private Character m_Character;
        private bool m_BehaviourEnabled;

        public Character Character => m_Character ??= GetComponentInParent<Character>(true);
        internal bool IsBehaviourEnabled => m_BehaviourEnabled;

        protected T GetModule<T>() where T : class => Character != null ? Character.GetModule<T>() : null;

        protected void GetModule<T>(out T module) where T : class => module = GetModule<T>();

        protected virtual void OnBehaviourEnabled() { }

        protected virtual void OnBehaviourDisabled() { }

        internal void TryEnableBehaviour()
        {
            if (m_BehaviourEnabled || !isActiveAndEnabled || Character == null || !Character.IsInitialized)
                return;

            m_BehaviourEnabled = true;
            OnBehaviourEnabled();
        }

        private void OnEnable() => TryEnableBehaviour();

        private void OnDisable()
        {
            if (!m_BehaviourEnabled)
                return;

            m_BehaviourEnabled = false;
            OnBehaviourDisabled();
        }
    }
}
