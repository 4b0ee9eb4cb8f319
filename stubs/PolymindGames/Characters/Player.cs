// Stand-in for PolymindGames' Player (framework): the character the local user controls, with a static LocalPlayer.
using UnityEngine;
using UnityEngine.Events;

namespace PolymindGames
{
    public class Player : Character
    {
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
        }

        private void OnDestroy()
        {
            if (s_LocalPlayer == this)
                LocalPlayer = null;
        }
    }
}
