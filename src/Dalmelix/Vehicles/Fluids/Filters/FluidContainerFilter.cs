using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Vehicles.Fluids.Filters
{
    /// <summary>
    /// An inspector list of container filters combined with AND; an empty list passes.
    /// </summary>
    [Serializable]
    public class FluidContainerFilter
    {
        [SerializeReference] private List<IFluidContainerFilter> _filters = new();

        public bool IsValid(CarFluidContainer container)
        {
            foreach (var filter in _filters)
            {
                if (filter != null && !filter.IsValid(container))
                    return false;
            }

            return true;
        }
    }
}
