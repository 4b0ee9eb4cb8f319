/*
 * Component that accepts poured Fluid, with a CanBePourIn flag and a pouring point.
 */
using Dalmelix.Fluids;
using UnityEngine;

namespace Dalmelix.Stations
{
    public interface IPourInContainer : IBehaviour
    {
        bool CanBePourIn { get; }
        Transform PouringPoint { get; }
        void PourIn(Fluid fluid);
    }
}
