using PolymindGames;
using UnityEngine;

namespace Dalmelix.Player
{
    /// <summary>
    /// Character module with the pouring and drinking points of held vessels; Use forwards an
    /// action to the held IUsable when it can be used.
    /// </summary>
    public class UsingModule : CharacterBehaviour, IUsingModule
    {
        [SerializeField] private Transform _poutingTransform;
        [SerializeField] private Transform _drinkingTransform;

        public Transform PoutingTransform => _poutingTransform;
        public Transform DrinkingTransform => _drinkingTransform;

        public bool Use(InteractionAction useAction)
        {
            if (!Character.TryGetModule<IHoldingModule>(out var holding) || !holding.IsHolding)
                return false;

            if (holding.Holding is not IUsable usable || !usable.IsUsable)
                return false;

            usable.Use(useAction);
            return true;
        }
    }
}
