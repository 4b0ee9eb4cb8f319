/*
 * Sets up a tire replacement job selected by a WheelIdentifier flag mask. Setup rerolls the
 * quality of the tire on each selected wheel that has one. The description states the number of
 * selected wheels and the completed count, then lists a localized tire name for each wheel. All
 * three loops walk the same enum values in the same way.
 */
using System;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Upgrades;
using MELRALIX;
using MELRALIX.Localization;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class ChangeTiresTask : Task
    {
        [Header("Wheels")]
        [SerializeField] private WheelIdentifier _wheels;
        /// <summary>
        /// Lower (x) and upper (y) bounds for each selected tire's random quality.
        /// </summary>
        [SerializeField] private Vector2Int _quality = new Vector2Int(0, 100);

        protected override string m_GroupName => "parts";
        protected override string m_DescriptionSource => "TaskDescription_ChangeTires";
        public WheelIdentifier WheelsMask => _wheels;

        public override string Description => GetProgressDescription(0);

        public string GetProgressDescription(int completed)
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine(m_Description.GetLocalizedString(GetWheelsSelectedAmount(), completed));

            // None is skipped because HasFlag with a zero-valued flag returns true for every mask.
            foreach (WheelIdentifier wheel in Enum.GetValues(typeof(WheelIdentifier)))
            {
                if (wheel != WheelIdentifier.None && WheelsMask.HasFlag(wheel))
                    sb.AppendLine("  - " + Game.Instance.Database.Localization.GetLocalizedTireName(wheel));
            }

            return sb.ToString();
        }

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var structureModule = car.GetModule<ICarStructureModule>();

            foreach (WheelIdentifier wheel in Enum.GetValues(typeof(WheelIdentifier)))
            {
                // The conditions short-circuit in order, so unselected wheels, wheels without a
                // slot and slots without a tire are skipped silently.
                if (wheel != WheelIdentifier.None && WheelsMask.HasFlag(wheel) && structureModule.TryGetWheelSlot(wheel, out var slot) && slot.HasTire())
                    slot.GetTire().Quality = _quality.RandomInRange();
            }

            var tracker = new ChangeTiresTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }

        /// <summary>
        /// Counts each non-None enum value contained in the mask once. For example, a mask
        /// combining two single-wheel flags yields 2.
        /// </summary>
        public int GetWheelsSelectedAmount()
        {
            // An empty mask returns 0 without enumerating the enum.
            if(WheelsMask == WheelIdentifier.None)
                return 0;

            var wheelsAmount = 0;
            foreach (WheelIdentifier wheel in Enum.GetValues(typeof(WheelIdentifier)))
            {
                if (wheel != WheelIdentifier.None && WheelsMask.HasFlag(wheel))
                    wheelsAmount++;
            }

            return wheelsAmount;
        }
    }
}
