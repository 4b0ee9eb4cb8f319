/*
 * Wraps a FluidContainer in a component and raises OnAmountChanged after every change made through
 * it. The container is created on first access, with the initial fill capped at capacity. Reads
 * are forwarded to the container.
 */
using Dalmelix.Fluids;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Scene component holding a FluidContainer of the given capacity, optionally pre-filled;
    /// its own OnAmountChanged fires after every change, so it survives the save system replacing
    /// the container.
    /// </summary>
    public class FluidContainerBehaviour : MonoBehaviour, IFluidContainer
    {
        [SerializeField] private float m_Capacity = 1f;
        [SerializeField] private FluidData m_InitialFluid;
        [SerializeField] private float m_InitialAmount;

        private FluidContainer m_Container;

        /// <summary>
        /// Changes made directly on the returned container do not raise OnAmountChanged.
        /// </summary>
        public FluidContainer Container
        {
            get
            {
                // Created lazily, so the first reader gets a ready container even if it runs
                // before this component's Awake.
                if (m_Container == null)
                {
                    m_Container = new FluidContainer(m_Capacity);
                    // Pre-fills only when both a fluid and a positive amount are set. An amount of
                    // 2 with a capacity of 1 adds 1.
                    if (m_InitialFluid != null && m_InitialAmount > 0f)
                        m_Container.Add(new Fluid(m_InitialFluid, Mathf.Min(m_InitialAmount, m_Capacity)));
                }

                return m_Container;
            }
        }

        public Fluid Fluid => Container.Fluid;
        public float Amount => Container.Amount;
        public float Capacity => Container.Capacity;
        public float CapacityLeft => Container.CapacityLeft;
        public float NormalizedFill => Container.NormalizedFill;
        public bool IsEmpty => Container.IsEmpty;
        public bool IsFull => Container.IsFull;

        public event UnityAction OnAmountChanged;

        public void Add(Fluid fluid)
        {
            Container.Add(fluid);
            OnAmountChanged?.Invoke();
        }

        public void Set(float amount)
        {
            Container.Set(amount);
            // Like every other change method, it raises the event even when nothing changed.
            OnAmountChanged?.Invoke();
        }

        public Fluid Remove(float amount)
        {
            var fluid = Container.Remove(amount);
            OnAmountChanged?.Invoke();
            return fluid;
        }

        public void Flush()
        {
            Container.Flush();
            OnAmountChanged?.Invoke();
        }

        public void SetCapacity(float capacity)
        {
            // Keeps the serialized capacity in line with the live container.
            m_Capacity = capacity;
            Container.SetCapacity(capacity);
            OnAmountChanged?.Invoke();
        }
    }
}
