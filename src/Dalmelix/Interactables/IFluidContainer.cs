/*
 * Fluid container contract. It holds a Fluid with an amount and a capacity, reports capacity left,
 * normalized fill and empty or full flags, lets fluid be added, set, removed by amount or flushed,
 * and exposes an OnAmountChanged event.
 */
using Dalmelix.Fluids;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IFluidContainer
    {
        Fluid Fluid { get; }
        float Amount { get; }
        float Capacity { get; }
        float CapacityLeft { get; }
        float NormalizedFill { get; }
        bool IsEmpty { get; }
        bool IsFull { get; }
        void Add(Fluid fluid);
        void Set(float amount);
        Fluid Remove(float amount);
        void Flush();
        event UnityAction OnAmountChanged;
    }
}
