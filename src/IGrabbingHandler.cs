using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A character module. HoldingGrabbable may be set while IsHolding is false, because it also tracks
/// what is only hovered, so check IsHolding before treating it as held. Rotate takes a mouse delta,
/// not an absolute angle. Grabbing lockers are keyed by object reference: remove each one with the
/// same reference that added it.
/// </summary>
public interface IGrabbingHandler : ICharacterModule
{
    /// <summary>
    /// World transform of the hand
    /// </summary>
    Transform View { get; }

    /// <summary>
    /// Character owner reference
    /// </summary>
    Character Character { get; }

    /// <summary>
    /// Is the player currently holding anything?
    /// </summary>
    bool IsHolding { get; }

    /// <summary>
    /// Reference to holding/hovering Grabbable, regardless if it's holding(IsHolding) or not. Useful to find what grabbable player is facing, even if he's not holding it.
    /// </summary>
    IGrabbable HoldingGrabbable { get; }

    /// <summary>
    /// Called when the player would hover an object (By starting raycast)
    /// </summary>
    event UnityAction<IGrabbable> StartHover;

    /// <summary>
    /// Called when the player would hover an object (By stopping raycast)
    /// </summary>
    event UnityAction<IGrabbable> StopHover;

    /// <summary>
    /// Called when player grabbed any object.
    /// </summary>
    event UnityAction<IGrabbable> Grabbed;

    /// <summary>
    /// Starts raycast to grab an object.
    /// </summary>
    void StartGrabbing();

    /// <summary>
    /// Orders the player to drop grabbing object.
    /// </summary>
    void StopGrabbing();

    /// <summary>
    /// Allows to rotate grabbing object.
    /// </summary>
    /// <param name="value">Mouse delta value</param>
    void Rotate(float value);

    /// <summary>
    /// Can player grab this object at the moment?
    /// </summary>
    /// <param name="grabbable">Grabbable object</param>
    bool CanBeGrabbed(IGrabbable grabbable);

    /// <summary>
    /// Adds a reference which will lock the grabbing ability of the character.
    /// </summary>
    void AddGrabbingLocker(Object locker);

    /// <summary>
    /// Removes a reference which was locking the grabbing ability of the character.
    /// </summary>
    void RemoveGrabbingLocker(Object locker);
}
