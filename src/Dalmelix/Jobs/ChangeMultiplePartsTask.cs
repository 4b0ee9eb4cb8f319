/*
 * Sets up a job to replace several parts. Setup rerolls the quality of the part in each listed
 * occupied slot within the Quality range, then registers a ChangeMultiplePartsTaskTracker. The
 * description shows the total and completed counts, followed by an optional list of part names.
 */
using System;
using System.Text;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Procedural;
using Dalmelix.Vehicles.Upgrades;
using MELRALIX;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class ChangeMultiplePartsTask : Task
    {
        public CarSlotIdentifier[] Parts;
        /// <summary>
        /// Minimum (x) and maximum (y) quality, on 0..100, for the random quality each listed part
        /// gets during Setup.
        /// </summary>
        [Vector2Range(0f, 100f)] public Vector2 Quality;

        public bool ListParts = true;

        protected override string m_GroupName => "parts";
        protected override string m_DescriptionSource => "TaskDescription_ChangeMultipleParts";

        /// <summary>
        /// Uses zero completed parts, which is the state before any work is done.
        /// </summary>
        public override string Description => GetProgressDescription(0);

        /// <summary>
        /// The first line is localized with the part count and the completed count as format
        /// arguments. When ListParts is set, one "  - name" line follows for each part, in array
        /// order.
        /// </summary>
        public string GetProgressDescription(int completed)
        {
            var sb = new StringBuilder();

            sb.AppendLine(m_Description.GetLocalizedString(Parts.Length, completed));

            if (ListParts)
                foreach (var part in Parts)
                    sb.AppendLine("  - " + part.Name);

            return sb.ToString();
        }

        /// <summary>
        /// This overload returns the unformatted localized string itself and does not use the
        /// progress argument.
        /// </summary>
        public LocalizedString GetProgressDescription(object progress) {
            return m_Description;
        }

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var structureModule = car.GetModule<ICarStructureModule>();

            foreach (var part in Parts)
            {
                // A slot the car lacks is only logged, and an empty slot is left as it is. Neither
                // case stops the loop or the registration.
                if ( structureModule.TryGetSlot( part, out var slot ) ) {
                    if ( slot.IsOccupied )
                        slot.CarPart.Quality = Quality.RandomInRange();
                }
                else
                    Debug.LogWarning("Could not find slot: " + part.name);
            }

            var tracker = new ChangeMultiplePartsTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
