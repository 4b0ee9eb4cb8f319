using Dalmelix.Player;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when the player takes a holdable into the hands.
    /// </summary>
    public readonly struct GrabHoldableEvent
    {
        public IHoldable Holdable { get; }

        public GrabHoldableEvent(IHoldable holdable)
        {
            Holdable = holdable;
        }
    }
}
