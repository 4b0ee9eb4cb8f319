/*
 * Character module exposing one held IHoldable. Grab and Drop return bools, with an event for
 * each.
 */
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Player
{
    public interface IHoldingModule : ICharacterModule
    {
        bool IsHolding { get; }

        IHoldable Holding { get; }

        bool Grab(IHoldable holdable);
        bool Drop();

        event UnityAction<IHoldable> OnGrab;
        event UnityAction OnDrop;
    }
}
