// Stand-in for PolymindGames' PlayerUIBehaviour (framework): a UI component attached to the local player, with locale-change hook.
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace PolymindGames.UISystem
{
    public abstract class PlayerUIBehaviour : MonoBehaviour
    {
        public Player Player { get; private set; }

        protected T GetModule<T>() where T : class => Player != null ? Player.GetModule<T>() : null;

        protected void GetModule<T>(out T module) where T : class => module = GetModule<T>();

        protected virtual void OnAttachment() { }

        protected virtual void OnDetachment() { }

        protected virtual void OnLocaleChanged() { }

        internal void Attach(Player player)
        {
            if (Player == player)
                return;

            Detach();
            if (player == null)
                return;

            Player = player;
            LocalizationSettings.SelectedLocaleChanged += HandleLocaleChanged;
            OnAttachment();
        }

        internal void Detach()
        {
            if (Player == null)
                return;

            LocalizationSettings.SelectedLocaleChanged -= HandleLocaleChanged;
            OnDetachment();
            Player = null;
        }

        private void HandleLocaleChanged(Locale locale) => OnLocaleChanged();

        private void Awake() => PlayerUIManager.Register(this);

        private void OnDestroy() => PlayerUIManager.Unregister(this);
    }
}
