/*
 * Gameplay action that shows the in-game credits panel and raises _onHidden when that panel is
 * next hidden.
 */
using Dalmelix.UI;
using Dalmelix.UI.Settings;
using PolymindGames.UISystem;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class ShowCreditsPanelAction : IGameplayAction
    {
        [SerializeField] private UnityEvent _onHidden;

        public void Invoke()
        {
            if (PlayerUIManager.TryGetPanel<InGameCreditsUI>(out var panel))
            {
                panel.Show(new CreditsConfig(true, true, true));

                // Removing the handler before adding it keeps a single subscription even if Invoke
                // runs repeatedly, so _onHidden is not raised several times per hide.
                panel.Hidden -= OnPanelHidden;
                panel.Hidden += OnPanelHidden;
            }
        }

        /// <summary>
        /// Unsubscribes first, so the callback acts only once per show. _onHidden is still raised
        /// even if the panel can no longer be looked up.
        /// </summary>
        private void OnPanelHidden()
        {
            if (PlayerUIManager.TryGetPanel<InGameCreditsUI>(out var panel))
            {
                panel.Hidden -= OnPanelHidden;
            }

            _onHidden?.Invoke();
        }
    }
}
