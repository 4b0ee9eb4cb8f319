/*
 * Raises the base listener's trigger whenever the local player's drugs module reports drinking,
 * subscribing on enable and unsubscribing on disable.
 */
using PolymindGames;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.Lockers
{
    public class DrinkingEventListener : IEventListener
    {
        private Dalmelix.Player.IDrugsModule _drugsModule;

        public override void OnEnabled()
        {
            // If the local player has no such module, nothing is subscribed and this listener
            // never fires.
            if (PolymindGames.Player.LocalPlayer.TryGetModule<Dalmelix.Player.IDrugsModule>(out _drugsModule))
            {
                _drugsModule.OnDrinking += OnDrinking;
            }
        }

        public override void OnDisabled()
        {
            if (_drugsModule != null)
            {
                _drugsModule.OnDrinking -= OnDrinking;
            }

            _drugsModule = null;
        }

        private void OnDrinking()
        {
            OnEventTriggered();
        }
    }
}
