/*
 * Extends the base trigger handling so that when the collider belongs to a vehicle, that vehicle's
 * owner also raises the trigger enter and exit events.
 */
namespace PolymindGames;

using Dalmelix.Vehicles;
using UnityEngine;

/// <summary>
/// Characher Trigger Handler.
/// </summary>
public sealed class CharacterTriggerHandler : TriggerEventHandler<ICharacter>
{
    #region Unity Callbacks

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);

        // The event fires only while the vehicle is possessed, and it passes the vehicle's Owner
        // rather than the collider's own object.
        if (other.gameObject.TryGetComponentInFirstParent<IDriveableVehicle>(out var vehicle) && vehicle.IsPossessed)
            m_TriggerEnter.Invoke(vehicle.Owner);
    }

    protected override void OnTriggerExit(Collider other)
    {
        base.OnTriggerExit(other);

        if (other.gameObject.TryGetComponentInFirstParent<IDriveableVehicle>(out var vehicle) && vehicle.IsPossessed)
            m_TriggerExit.Invoke(vehicle.Owner);
    }

    #endregion
}
