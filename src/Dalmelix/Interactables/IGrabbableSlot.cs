/*
 * Slot for grabbables: Attach returns a bool and Detach returns an IGrabbable, with an event for
 * each. It also gives a per-item attach point, a blocked check, and hover callbacks from a
 * grabbing handler.
 */
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IGrabbableSlot : IBehaviour
    {
        event UnityAction<IGrabbable> Attached;
        event UnityAction<IGrabbable> Detached;
        bool IsBlocked();
        bool Attach(IGrabbable grabbable);
        IGrabbable Detach();
        Transform GetAttachPoint(IGrabbable grabbable);
        void OnHoverStart(IGrabbingHandler handler, IGrabbable grabbable);
        void OnHoverStop(IGrabbingHandler handler, IGrabbable grabbable);
    }
}
