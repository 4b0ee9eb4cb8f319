/*
 * Wraps a Fluid with a capacity limit and raises OnAmountChanged after each operation that can
 * change the contents. Add trims incoming fluid to the remaining space, Set and SetCapacity
 * rescale the current ingredients, and Remove and Flush take fluid out.
 */
using Dalmelix.Interactables;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Fluids
{
    public class FluidContainer : IFluidContainer
    {
        public Fluid Fluid { get; private set; }
        public float Capacity { get; private set; }

        public float Amount => Fluid.Amount;
        public bool IsEmpty => Mathf.Approximately(Amount, 0);
        public bool IsFull => Mathf.Approximately(Amount, Capacity);
        public float CapacityLeft => Mathf.Max(0, Capacity - Amount);
        public float NormalizedFill => Mathf.Clamp01(Amount / Capacity);

        public event UnityAction OnAmountChanged;

        public FluidContainer()
        {
            Capacity = 0;
            Fluid = Fluid.Default;
        }

        public FluidContainer(float capacity)
        {
            Capacity = capacity;
            Fluid = Fluid.Default;
        }

        public void SetCapacity(float capacity)
        {
            // A negative capacity is treated as its magnitude. Shrinking below the current amount
            // scales every ingredient down to fit.
            capacity = Mathf.Abs(capacity);
            this.Capacity = capacity;

            if (Amount > capacity)
            {
                Fluid.Set(capacity);
                OnAmountChanged?.Invoke();
            }
        }

        public void Add(Fluid fluid)
        {
            if (IsFull)
            {
                return;
            }

            // Get splits exactly CapacityLeft off the argument, so the excess stays with the
            // caller. When the fluid fits, it is mixed in whole and the argument keeps its amount.
            if (fluid.Amount > CapacityLeft)
            {
                fluid = fluid.Get(CapacityLeft);
            }

            Fluid.Mix(fluid);
            OnAmountChanged?.Invoke();
        }

        public void Set(float amount)
        {
            amount = Mathf.Clamp(amount, 0, Capacity);
            Fluid.Set(amount);
            OnAmountChanged?.Invoke();
        }

        public Fluid Remove(float amount)
        {
            // The event fires even when nothing was removed.
            var fluid = Fluid.Get(amount);
            OnAmountChanged?.Invoke();

            return fluid;
        }

        public void Flush()
        {
            Fluid = Fluid.Default;
            OnAmountChanged?.Invoke();
        }
    }
}
