namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when the player releases a grabbable.
    /// </summary>
    public readonly struct DropGrabbableEvent
    {
        public IGrabbable Grabbable { get; }

        public DropGrabbableEvent(IGrabbable grabbable)
        {
            Grabbable = grabbable;
        }
    }
}
