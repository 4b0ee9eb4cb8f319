/*
 * Locker that sets every listed fluid mixing station's Interactable flag to the given state, or to
 * its opposite when inverse is set.
 */
using Dalmelix.Stations;
using UnityEngine;

namespace Dalmelix.Gameplay.Lockers
{
    [AddComponentMenu("Lockers/Fluid Mixing Station Locker")]
    public class FluidMixingStationLocker : IStateLocker
    {
        [SerializeField] private FluidsMixingStation[] _stations = System.Array.Empty<FluidsMixingStation>();
        [SerializeField] private bool _inverse = default;

        public override void Set(bool state)
        {
            foreach (FluidsMixingStation station in _stations)
            {
                // Example: with inverse on, Set(true) makes each station non-interactable.
                station.Interactable = _inverse ? !state : state;
            }
        }
    }
}
