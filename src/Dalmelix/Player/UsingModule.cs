using PolymindGames;
using UnityEngine;

namespace Dalmelix.Player
{
    /// <summary>
    /// Character module with the pouring and drinking points of held vessels; Use forwards an
    /// action to the held IUsable, else to the looked-at one (a jack in its slot), when it can be
    /// used.
    /// </summary>
    public class UsingModule : CharacterBehaviour, IUsingModule
    {
        [SerializeField] private Transform _poutingTransform;
        [SerializeField] private Transform _drinkingTransform;

        public Transform PoutingTransform => _poutingTransform;
        public Transform DrinkingTransform => _drinkingTransform;

        public bool Use(InteractionAction useAction)
        {
            IUsable usable = Character.TryGetModule<IHoldingModule>(out var holding) && holding.IsHolding ? holding.Holding as IUsable : null;
            usable ??= Character.GetModule<IInteractionHandler>().Hoverable as IUsable;

            if (usable == null || !usable.IsUsable)
                return false;

            usable.Use(useAction);
            return true;
        }
    }
}
