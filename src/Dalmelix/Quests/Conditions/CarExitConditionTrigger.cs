/*
 * Meets a condition when the local player leaves a car, either the one chosen by TargetCar or any
 * car when that is left empty.
 */
using UnityEngine;
using Dalmelix.Vehicles;
using PolymindGames;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Exit Car")]
    public class CarExitConditionTrigger : BaseQuestConditionTrigger
    {
        /// <summary>
        /// Null means leaving any car counts.
        /// </summary>
        [field: SerializeField] private CarIdentifier TargetCar { get; set; }

        private PolymindGames.Player _localPlayer;
        private DrivingModule _drivingModule;

        public override void OnTriggerEnabled()
        {
            _localPlayer = PolymindGames.Player.LocalPlayer;
            _localPlayer.GetModule(out _drivingModule);
            // Subscribed on enable and removed in OnTriggerDisabled, so exits only count while the
            // trigger is enabled.
            _drivingModule.VehicleLeft += OnVehicleLeft;
        }

        public override void OnTriggerDisabled()
        {
            if (_localPlayer != null)
            {
                _localPlayer = null;
            }

            if (_drivingModule != null)
            {
                _drivingModule.VehicleLeft -= OnVehicleLeft;
                _drivingModule = null;
            }
        }

        private void OnVehicleLeft(IDriveableVehicle vehicle)
        {
            // Vehicles that are not cars are ignored.
            if (vehicle is not ICarDrivingModule carDriving)
            {
                return;
            }

            Debug.Log($"CarExitConditionTrigger: OnVehicleLeft {carDriving.Car.Identifier}");

            if (TargetCar == null)
            {
                OnConditionMeet();
                return;
            }

            if (carDriving.Car.Identifier == TargetCar)
            {
                OnConditionMeet();
            }
        }

        /// <summary>
        /// Empty override: this trigger adds nothing to the stage's total or completed counts.
        /// </summary>
        public override void UpdateStageProgress(ref StageProgress progress)
        {

        }
    }
}
