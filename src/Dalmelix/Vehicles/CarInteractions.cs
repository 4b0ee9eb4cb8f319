/*
 * Flags naming which interactions a car allows. All is ~0, so every bit is set.
 */
using System;

namespace Dalmelix.Vehicles
{
    [Flags]
    public enum CarInteractions
    {
        Non = 0,
        CanPartsBeDemounted = 1 << 0,
        CanPartsBeInteracted = 1 << 1,
        CanFluidsBeInteracted = 1 << 2,
        CanCarBePainted = 1 << 3,
        All = ~0
    }
}
