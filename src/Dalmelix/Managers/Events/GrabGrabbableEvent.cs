namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when the player starts dragging a grabbable.
    /// </summary>
    public readonly struct GrabGrabbableEvent
    {
        public IGrabbable Grabbable { get; }

        public GrabGrabbableEvent(IGrabbable grabbable)
        {
            Grabbable = grabbable;
        }
    }
}
