/*
 * Shows the on-screen control hints for the vehicle the player is driving. It listens to the
 * player's driving module. On possession it switches on the car or bike panel based on the
 * vehicle's runtime type and binds each hint to the matching input action. On leaving it hides
 * both panels. Radio hints are bound only when the car has a radio module, and the driving hints
 * only when a DrivingInput component is found.
 */
using PolymindGames.UISystem;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using PolymindGames.InputSystem;
using MELRALIX.Core;
using PolymindGames.SaveSystem;
using PolymindGames.PopupSystem;
using Simplicity.SaveSystem.UI;
using Sirenix.OdinInspector;
using PolymindGames.SoundSystem;
using PolymindGames.WieldableSystem;
using MELRALIX.Audio;
using Dalmelix.Vehicles;
using Simplicity.Inputs;

namespace Dalmelix.UI
{
    public class VehicleUI : PlayerUIBehaviour
    {
        private const string CAR_GROUP = "Car";
        private const string BIKE_GROUP = "Bike";

        [SerializeField] private GameObject _carUI;

        [SerializeField] private LocalizedControlUI _cameraInput;
        [SerializeField] private LocalizedControlUI _leaveCarInput;
        [SerializeField] private LocalizedControlUI _toggleRadioInput;
        [SerializeField] private LocalizedControlUI _volumeInput;

        [SerializeField] private GameObject _bikeUI;
        [SerializeField] private LocalizedControlUI _leaveBikeInput;

        private DrivingInput _drivingInput;
        private IDrivingModule _drivingModule;

        protected override void OnAttachment()
        {
            // Gets the player's driving module. Its events are subscribed here and unsubscribed in
            // OnDetachment.
            GetModule(out _drivingModule);

            _drivingModule.VehiclePossessed += OnVehiclePossessed;
            _drivingModule.VehicleLeft += OnVehicleLeft;

            // This can be null, so every branch tests it before use.
            _drivingInput = _drivingModule.gameObject.GetComponent<DrivingInput>();

            _carUI.SetActive(false);
            _bikeUI.SetActive(false);
        }
        protected override void OnDetachment()
        {
            _drivingModule.VehiclePossessed -= OnVehiclePossessed;
            _drivingModule.VehicleLeft -= OnVehicleLeft;
        }
        private void OnVehiclePossessed(IDriveableVehicle vehicle)
        {
            // Chooses a panel by runtime type. Bikes are checked first, and any other vehicle type
            // falls to default.
            switch (vehicle)
            {
                case BikeVehicleController _:
                {
                    _bikeUI.SetActive(true);
                    if (_drivingInput)
                        _leaveBikeInput.Set(_drivingInput.LeaveInput);
                    break;
                }
                case CarDrivingModule drivingModule:
                {
                    _carUI.SetActive(true);
                    var car = drivingModule.Car;
                    // Without a radio module, the radio and volume hints are left with whatever
                    // they were bound to before.
                    if (car.TryGetModule(out ICarRadioModule radioModule))
                    {
                        // ToggleInput and VolumeInput wrap their actions, so the InputAction is
                        // passed in; the driving hints below take the DrivingInput properties
                        // directly.
                        _toggleRadioInput.Set(radioModule.ToggleInput.InputAction);

                        _volumeInput.Set(radioModule.VolumeInput.InputAction);
                    }

                    if (_drivingInput)
                    {
                        _cameraInput.Set(_drivingInput.SwitchCameraInput);
                        _leaveCarInput.Set(_drivingInput.LeaveInput);
                    }
                    break;
                }
                default:
                {
                    // Other vehicle types get no panel. The bike's leave hint is still bound,
                    // though its panel stays hidden.
                    _bikeUI.SetActive(false);
                    _carUI.SetActive(false);

                    if (_drivingInput)
                    {
                        _leaveBikeInput.Set(_drivingInput.LeaveInput);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Both panels are hidden on leaving, whatever the vehicle was.
        /// </summary>
        private void OnVehicleLeft(IDriveableVehicle vehicle)
        {
            _bikeUI.SetActive(false);
            _carUI.SetActive(false);
        }
    }
}
