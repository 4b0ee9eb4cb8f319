/*
 * Immutable pairing of a Collider with an optional IGrabbable; IsGrabbable is true only when that
 * reference is non-null.
 */
using UnityEngine;

public class GrabbableInfo
{
    public readonly Collider Collider;
    public readonly IGrabbable Grabbable;

    public bool IsGrabbable => Grabbable != null;

    public GrabbableInfo(Collider collider, IGrabbable grabbable)
    {
        Collider = collider;
        Grabbable = grabbable;
    }
}
