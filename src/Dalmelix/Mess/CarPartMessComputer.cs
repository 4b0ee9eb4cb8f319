/*
 * Scores mess for one car part slot. When the slot is bound to a car that has an ICarMessModule,
 * the computer registers itself with that module. ComputeMess then adds entries for a missing
 * part, a non-original part of insufficient quality, or a part that is not fully mounted.
 * Registration is undone on unbind or disable, and OnEnable catches up when the slot was already
 * bound before enabling. Points come from the base class ComputePoints, fed with the configured
 * value tuples.
 */
using UnityEngine;
using System.Collections.Generic;
using Dalmelix.Vehicles;
using Dalmelix.Fluids;

namespace Dalmelix.Mess
{
    public class CarPartMessComputer : BaseMessComputer
    {
        /// <summary>
        /// Falls back to a CarPartSlot found in the parents when left unassigned.
        /// </summary>
        [SerializeField] private CarPartSlot m_Slot = null;
        
        [Header("References")]
        [SerializeField] private MessTuple m_RequiredPartMess = null;
        [SerializeField] private MessTuple m_OptionalPartMess = null;
        [SerializeField] private MessTuple m_LoosePartMess = null;

        /// <summary>
        /// Quality tuples, chosen by whether the slot is required, for non-original parts.
        /// </summary>
        [SerializeField] private MessTriple m_RequiredPartQualityMess = default;
        [SerializeField] private MessTriple m_OptionlPartQualityMess = default;
        
        /// <summary>
        /// Global range from the game settings that converts a part's raw quality before scoring.
        /// </summary>
        private ScriptableValueRange m_QualityRange = null;
        
        /// <summary>
        /// The module this computer is registered with; null whenever it is not registered.
        /// </summary>
        private ICarMessModule m_CarMessModule = null;

        //----------------------------------------------------------------------------------------//

        private void Awake()
        {
            // Obtain global quality range.
            m_QualityRange = MELRALIX.Game.Instance.Database.Settings.CarPartsQualityRange;

            if (m_Slot == null)
                m_Slot = GetComponentInParent<CarPartSlot>();
        }

        private void OnEnable()
        {
            // Subscribes before the catch-up call below, so a bind after enabling is also handled.
            m_Slot.OnSlotBinded += OnSlotBinded;
            m_Slot.OnSlotUnbinded += OnSlotUnbinded;

            // Run actions if slot has already been filled.
            if (m_Slot.Car != null)
                OnSlotBinded(m_Slot.Car);
        }

        private void OnDisable()
        {
            // Unsubscribe.
            m_Slot.OnSlotBinded -= OnSlotBinded;
            // Unregisters on disable as well, so a disabled computer never stays listed in the
            // module.
            m_Slot.OnSlotUnbinded -= OnSlotUnbinded;

            // Unregister module.
            if (m_CarMessModule != null)
            {
                // The field is cleared so a later unbind or disable does not unregister twice.
                m_CarMessModule.Unregister(this);
                m_CarMessModule = null;
            }
        }

        //----------------------------------------------------------------------------------------//

        private void OnSlotBinded(Car car)
        {
            // Register to car mess module.
            if (car.TryGetModule<ICarMessModule>(out m_CarMessModule))
                m_CarMessModule.Register(this);
        }

        private void OnSlotUnbinded(Car car)
        {
            // Unregister module.
            if (m_CarMessModule != null)
            {
                // Unbinding clears the registration the same way disabling does.
                m_CarMessModule.Unregister(this);
                m_CarMessModule = null;
            }
        }

        //----------------------------------------------------------------------------------------//
        public override void ComputeMess(List<MessEntity> output)
        {
            // Occupied slots are scored on part quality and fastening; empty slots are scored on
            // the missing part.
            if (m_Slot.IsOccupied)
            {
                // Check for attached part quality if it is not original.
                if (m_Slot.IsAttachedPartOriginal == false)
                {
                    // Required and optional slots score quality against different tuples.
                    var quality = m_Slot.IsRequired ? m_RequiredPartQualityMess : m_OptionlPartQualityMess;
                    
                    // Compute points based on the quality.
                    float qualityActual = m_QualityRange.EvaluateQuality(m_Slot.CarPart.Quality);
                    // A result that is approximately zero adds no entry.
                    float points = ComputePoints(qualityActual, quality.Value, quality.FailedValue);

                    // Only add mess if points exist.
                    if (!Mathf.Approximately(points, 0f))
                        output.Add(new MessEntity(points, MessState.Normal, quality.Type, m_Slot.Identifier.Name));
                }
                
                // Check for mounting progress if the part is loose.
                float mountProgress = m_Slot.CarPart.HoldersModule.GetMountProgress();
                // The loose check also runs for original parts; a mount progress of 0.8 adds an
                // entry, while 1 adds nothing.
                if (Mathf.Approximately(mountProgress, 1f) == false)
                {
                    // Compute mess points and output.
                    float points = ComputePoints(mountProgress, m_LoosePartMess.Value, m_LoosePartMess.Value);
                    // The same Value is passed for both point arguments, and the entry is added
                    // even when the points are zero.
                    output.Add(new MessEntity(points, MessState.Normal, m_LoosePartMess.Type, m_Slot.Identifier.Name));
                }
            }
            else
            {
                // Skip optional slots that never had an original part.
                if (m_Slot.IsRequired == false && m_Slot.HadOriginalPart == false)
                    return;
                
                // Output the missing part mess.
                if (m_Slot.IsRequired)
                {
                    // A missing required part is the only case here marked Critical.
                    output.Add(new MessEntity(m_RequiredPartMess.Value, MessState.Critical,
                        m_RequiredPartMess.Type, m_Slot.Identifier.Name));
                }
                else
                {
                    // Reached only for optional slots that once held an original part, because of
                    // the early return above.
                    output.Add(new MessEntity(m_OptionalPartMess.Value, MessState.Normal,
                        m_OptionalPartMess.Type, m_Slot.Identifier.Name));
                }
            }
        }

        //----------------------------------------------------------------------------------------//

        private void OnValidate()
        {
            // Fills the slot reference in the editor as well, so the serialized field is set
            // before play.
            if (m_Slot == null)
                m_Slot = GetComponentInParent<CarPartSlot>();
        }
    }
}
