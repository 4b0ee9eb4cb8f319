/*
 * Turns progress on the car body's paintable surfaces into mess entries. Awake finds the parent
 * Car, waits for it to initialize if needed, and then caches the body and mess modules and
 * registers itself. ComputeMess runs ten checks in a fixed order. Each check reads the normalized
 * amount of one PaintableProperty and hands it to SetMessData, which adds nothing for finished
 * work and otherwise converts the remaining work into points. Cleaning, uncovered metal, rust,
 * dents and painting report only after the body module says that property has changed. The polish
 * and coverage checks report whenever the property exists.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using ScriptableObjectArchitecture;
using UnityEngine;

namespace Dalmelix.Mess
{
    /// <summary>
    /// Pairs the mess type reported for one check with its maximum points, which is the amount
    /// given when no progress has been made.
    /// </summary>
    [System.Serializable]
    internal class MessTuple
    {
        [SerializeField] private MessType m_Type;
        [SerializeField] private OverridableFloat m_Value;
        public MessType Type { get => m_Type; set => m_Type = value; }
        public OverridableFloat Value { get => m_Value; set => m_Value = value; }
    }

    /// <summary>
    /// Like MessTuple, but also holds a FailedValue alongside the type and value.
    /// </summary>
    [System.Serializable]
    internal class MessTriple
    {
        [SerializeField] private MessType m_Type;
        [SerializeField] private OverridableFloat m_Value;
        [SerializeField] private OverridableFloat m_FailedValue;
        public MessType Type { get => m_Type; set => m_Type = value; }
        public OverridableFloat Value { get => m_Value; set => m_Value = value; }
        public OverridableFloat FailedValue { get => m_FailedValue; set => m_FailedValue = value; }
    }

    public class CarBodyMessComputer : BaseMessComputer
    {
        #region References
        [Header("References")]
        [SerializeField] private MessTuple m_CleaningMess;
        [SerializeField] private MessTuple m_NonFilledDentsMess;
        [SerializeField] private MessTuple m_RustMess;
        [SerializeField] private MessTuple m_UncoveredMetalCarMess;
        [SerializeField] private MessTuple m_NonPaintedCarMess;
        [SerializeField] private MessTuple m_NonPolishedFillMess;
        [SerializeField] private MessTuple m_NonPolishedPaintMess;
        [SerializeField] private MessTuple m_CoveredRustMess;
        [SerializeField] private MessTuple m_CoveredFillMess;
        [SerializeField] private MessTuple m_CoveredDirtMess;
        #endregion


        /// <summary>
        /// These are filled once the car has initialized. Every Compute method uses both modules
        /// without a null check.
        /// </summary>
        private Car m_Car;
        private ICarBodyModule m_BodyModule;
        private ICarMessModule m_MessModule;

        /// <summary>
        /// The checks run in this order, so entries are appended to the output in the same order.
        /// </summary>
        public override void ComputeMess(List<MessEntity> output)
        {
            ComputeCleaningMess(output);
            ComputeUnconveredMetalMess(output);
            ComputeRustMess(output);
            ComputeDentsMess(output);
            ComputeNonPolishedFillMess(output);
            ComputeNonPolishedPaintMess(output);
            ComputeCoveredRustMess(output);
            ComputeCoveredFillMess(output);
            ComputeCoveredDirtMess(output);
            ComputeNonPaintedMess(output);
        }

        /// <summary>
        /// A Car must exist on this object or a parent; otherwise the IsInitialized read throws.
        /// </summary>
        private void Awake()
        {
            m_Car = GetComponentInParent<Car>();

            if (!m_Car.IsInitialized)
            {
                // The handler runs later and unsubscribes itself, so registration happens once
                // even though the car initializes after this component wakes.
                m_Car.OnInitialized += OnCarInitialized;

                return;
            }

            OnCarInitialized();
        }

        private void OnCarInitialized()
        {
            m_Car.OnInitialized -= OnCarInitialized;

            // Any module that is not found stays null; registration and every check then fail when
            // they use it.
            m_Car.TryGetModule(out m_BodyModule);
            m_Car.TryGetModule(out m_MessModule);

            m_MessModule.Register(this);
        }

        private void ComputeCleaningMess(List<MessEntity> data)
        {
            // The HasChanged gate means an untouched surface adds no entry for this check, even if
            // its amount is incomplete.
            if (!m_BodyModule.Has(PaintableProperty.DirtCleaned) || !m_BodyModule.HasChanged(PaintableProperty.DirtCleaned))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.DirtCleaned);

            SetMessData(data, remainingMess, m_CleaningMess);
        }

        private void ComputeUnconveredMetalMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.MetalVisible) || !m_BodyModule.HasChanged(PaintableProperty.MetalVisible))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.MetalVisible);

            SetMessData(data, remainingMess, m_UncoveredMetalCarMess);
        }

        private void ComputeDentsMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.DentsFilled) || !m_BodyModule.HasChanged(PaintableProperty.DentsFilled))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.DentsFilled);

            SetMessData(data, remainingMess, m_NonFilledDentsMess);
        }

        private void ComputeRustMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.RustRemoved) || !m_BodyModule.HasChanged(PaintableProperty.RustRemoved))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.RustRemoved);

            SetMessData(data, remainingMess, m_RustMess);
        }

        private void ComputeNonPaintedMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.PaintCoverage) || !m_BodyModule.HasChanged(PaintableProperty.PaintCoverage))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.PaintCoverage);

            SetMessData(data, remainingMess, m_NonPaintedCarMess);
        }

        private void ComputeNonPolishedFillMess(List<MessEntity> data)
        {
            // There is no HasChanged gate here, so any polish still remaining is reported even
            // before any work has started.
            if (!m_BodyModule.Has(PaintableProperty.FillPolish))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.FillPolish);

            SetMessData(data, remainingMess, m_NonPolishedFillMess);
        }

        private void ComputeNonPolishedPaintMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.PaintPolish))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.PaintPolish);

            SetMessData(data, remainingMess, m_NonPolishedPaintMess);
        }

        private void ComputeCoveredRustMess(List<MessEntity> data)
        {
            // As with the other coverage checks, this reports whenever the property exists,
            // without waiting for a change.
            if (!m_BodyModule.Has(PaintableProperty.RustCoverage))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.RustCoverage);

            SetMessData(data, remainingMess, m_CoveredRustMess);
        }

        private void ComputeCoveredFillMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.FillCoverage))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.FillCoverage);

            SetMessData(data, remainingMess, m_CoveredFillMess);
        }

        private void ComputeCoveredDirtMess(List<MessEntity> data)
        {
            if (!m_BodyModule.Has(PaintableProperty.DirtCoverage))
            {
                return;
            }

            float remainingMess = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.DirtCoverage);

            SetMessData(data, remainingMess, m_CoveredDirtMess);
        }

        /// <summary>
        /// progress is the normalized amount finished; the remaining part becomes points.
        /// </summary>
        private void SetMessData(List<MessEntity> data, float progress, MessTuple mess)
        {
            // 100% may still be slightly below 1f
            if (Mathf.Approximately(1f, progress))
            {
                return;
            }

            // Clamping makes the failed branch of ComputePoints unreachable, so passing Value as
            // both arguments is harmless. With Value 10 and progress 0.35, Lerp(10, 0, 0.35) =
            // 6.5, which is rounded up to 7. A progress of -0.2 clamps to 0 and gives 10.
            float mess_value = ComputePoints(Mathf.Clamp01(progress), mess.Value, mess.Value);
            data.Add(new MessEntity(mess_value, MessState.Normal, mess.Type));
        }
    }
}
