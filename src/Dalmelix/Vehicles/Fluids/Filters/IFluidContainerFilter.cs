/*
 * Declares a test deciding whether a given car fluid container qualifies.
 */
namespace Dalmelix.Vehicles.Fluids.Filters
{
    public interface IFluidContainerFilter
    {
        bool IsValid(CarFluidContainer container);
    }
}
