/*
 * Sets up a job to fit several parts. Setup destroys the part in each listed occupied slot,
 * leaving those slots empty, then registers a MountMultiplePartsTaskTracker. The description gives
 * the total and completed counts and can list the part names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Upgrades;
using MELRALIX;
using MELRALIX.Localization;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class MountMultiplePartTask : Task
    {
        public List<CarSlotIdentifier> Parts = new List<CarSlotIdentifier>();

        public bool ListParts = true;

        protected override string m_GroupName => "parts";
        protected override string m_DescriptionSource => "TaskDescription_MountMultipleParts";

        public override string Description => GetProgressDescription(0);

        /// <summary>
        /// Formats the localized line with Parts.Count and the completed count, then adds one "  -
        /// name" line per part when ListParts is true.
        /// </summary>
        public string GetProgressDescription(int completed)
        {
            var sb = new StringBuilder();

            sb.AppendLine(m_Description.GetLocalizedString(Parts.Count, completed));

            if (ListParts)
                foreach (var part in Parts)
                    sb.AppendLine("  - " + part.Name);

            return sb.ToString();
        }

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var structureModule = car.GetModule<ICarStructureModule>();

            foreach (var part in Parts)
            {
                // Missing slots and slots that are already empty are skipped without any warning.
                if ( structureModule.TryGetSlot( part, out var slot ) && slot.IsOccupied )
                    slot.DestroyPart();
            }

            var tracker = new MountMultiplePartsTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
