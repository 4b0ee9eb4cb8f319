/*
 * Sets up a single part mounting job. It destroys any part in the target slot so the slot starts
 * empty, then registers a MountPartTaskTracker.
 */
using System;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Upgrades;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class MountPartTask : Task
    {
        public CarSlotIdentifier Part;

        public override string Description => m_Description.GetLocalizedString( Part.Name );

        protected override string m_GroupName => "parts";
        protected override string m_DescriptionSource => "TaskDescription_MountPart";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var structureModule = car.GetModule<ICarStructureModule>();

            // Nothing is destroyed if the slot is absent or already empty. The tracker is still
            // registered.
            if (structureModule.TryGetSlot(Part, out var slot) && slot.IsOccupied)
                slot.DestroyPart();

            var tracker = new MountPartTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
