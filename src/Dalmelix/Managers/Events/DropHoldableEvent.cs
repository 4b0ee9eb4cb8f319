using Dalmelix.Player;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when the player lets a holdable go.
    /// </summary>
    public readonly struct DropHoldableEvent
    {
        public IHoldable Holdable { get; }

        public DropHoldableEvent(IHoldable holdable)
        {
            Holdable = holdable;
        }
    }
}
