using Dalmelix.Interactables;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Extends IBehaviour, so callers reach the GameObject and Transform without casting to a
/// component.
/// </summary>
public interface IGrabbable : IBehaviour
{
    /// <summary>
    /// Enables or disables interactions
    /// </summary>
    bool InteractionEnabled { get; set; }

    /// <summary>
    /// Can the item be grabbed at the moment? Is it free to take?
    /// </summary>
    bool CanBeGrabbed { get; }

    /// <summary>
    /// Was object grabbed?
    /// </summary>
    bool WasGrabbed { get; }

    /// <summary>
    /// Is the object grabbed?
    /// </summary>
    bool IsGrabbed { get; }

    /// <summary>
    /// Is the object currently placed in his slot?
    /// </summary>
    bool IsInsideSlot { get; }

    /// <summary>
    /// Object Rigidbody
    /// </summary>
    Rigidbody rigidbody { get; }

    /// <summary>
    /// Called when grabbable is attached to holder
    /// </summary>
    event UnityAction OnGrabbed;

    /// <summary>
    /// Called when player drop the object by himself.
    /// </summary>
    event UnityAction OnDropped;

    /// <summary>
    /// Called when grabbable is inserted into slot
    /// </summary>
    event UnityAction SlotInserted;

    /// <summary>
    /// Called when grabbable is removed from a slot.
    /// </summary>
    event UnityAction SlotRemoved;

    /// <summary>
    /// Called when grabbable reached state it was while attached to slot while was dropped previously.
    /// </summary>
    event UnityAction SlotReached;

    /// <summary>
    /// The anchor is returned in the object's local space, not world space.
    /// </summary>
    Vector3 GetLocalGrabAnchor();
    /// <summary>
    /// Hover calls come in pairs per character: each OnHoverStart should be followed by OnHoverEnd
    /// for the same character.
    /// </summary>
    void OnHoverStart(ICharacter character);
    void OnHoverEnd(ICharacter character);
    /// <summary>
    /// False means the holder did not take the object.
    /// </summary>
    bool TryGrab(IGrabbingHandler holder);
    void OnStopGrab();
    /// <summary>
    /// Slot callbacks receive the slot involved, so one grabbable can tell several slots apart.
    /// </summary>
    void OnSlotInserted(IGrabbableSlot slot);
    void OnSlotRemoved(IGrabbableSlot slot);
}
