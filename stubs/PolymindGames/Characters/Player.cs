// Stand-in for PolymindGames' Player (framework): the character the local user controls, with a static LocalPlayer;
// its input context is the default one while it lives, so with no context pushed only its on-foot input runs.
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.Events;

namespace PolymindGames
{
    public class Player : Character
    {
        [SerializeField] private InputContextGroup m_DefaultInputContext;

        private static Player s_LocalPlayer;

        public static Player LocalPlayer
        {
            get => s_LocalPlayer;
            set
            {
                if (s_LocalPlayer == value)
                    return;

                s_LocalPlayer = value;
                LocalPlayerChanged?.Invoke(value);
            }
        }

        public static event UnityAction<Player> LocalPlayerChanged;

        protected override void Awake()
        {
            base.Awake();
            LocalPlayer = this;
            if (m_DefaultInputContext != null)
                InputManager.DefaultContext = m_DefaultInputContext;
        }

        private void OnDestroy()
        {
            if (s_LocalPlayer == this)
                LocalPlayer = null;
            if (m_DefaultInputContext != null && InputManager.DefaultContext == m_DefaultInputContext)
                InputManager.DefaultContext = null;
        }
    }
}
