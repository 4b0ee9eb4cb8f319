/*
 * Hooks the radio's toggle and volume inputs to the driving module. The inputs are registered when
 * the car is possessed and unregistered when it is left or the module is disabled. A flag keeps
 * registration and unregistration from running twice. OnDestroy removes the event handlers added
 * in EnableModule.
 */
using Dalmelix.Interactables;
using MELRALIX;
using PolymindGames;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dalmelix.Vehicles
{
    /// <summary>
    /// The car's radio for the driver: while the car is possessed, the toggle input switches the
    /// radio and the volume input steps its volume as the radio's own hover input does.
    /// </summary>
    public class CarRadioModule : CarModule, ICarRadioModule
    {
        [SerializeField] private Radio _radio;
        [SerializeField] private InteractionData _toggleInput;
        [SerializeField] private InteractionData _volumeInput;

        private ICarDrivingModule _drivingModule;
        private bool _inputsRegistered;

        public InteractionData ToggleInput => _toggleInput;
        public InteractionData VolumeInput => _volumeInput;

        public override void EnableModule(Car car)
        {
            base.EnableModule(car);

            // Without a driving module, the inputs are never registered.
            if (car.TryGetModule(out _drivingModule))
            {
                _drivingModule.VehiclePossessed += RegisterInputs;
                _drivingModule.VehicleLeaved += UnregisterInputs;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnregisterInputs();
        }

        private void OnDestroy()
        {
            if (_drivingModule == null) return;

            _drivingModule.VehiclePossessed -= RegisterInputs;
            _drivingModule.VehicleLeaved -= UnregisterInputs;
        }

        private void RegisterInputs()
        {
            // With no radio, no handlers are registered, so OnToggle and OnVolumeChanged never run
            // without a radio.
            if (_inputsRegistered || _radio == null) return;

            PolymindGames.InputSystem.InputHelper.Enable(_toggleInput.InputAction);
            PolymindGames.InputSystem.InputHelper.Enable(_volumeInput.InputAction);
            PolymindGames.InputSystem.InputHelper.RegisterPerformed(_toggleInput.InputAction, OnToggle);
            PolymindGames.InputSystem.InputHelper.RegisterPerformed(_volumeInput.InputAction, OnVolumeChanged);
            _inputsRegistered = true;
        }

        private void UnregisterInputs()
        {
            if (!_inputsRegistered) return;

            PolymindGames.InputSystem.InputHelper.UnregisterPerfomed(_toggleInput.InputAction, OnToggle);
            PolymindGames.InputSystem.InputHelper.UnregisterPerfomed(_volumeInput.InputAction, OnVolumeChanged);
            _inputsRegistered = false;
        }

        private void OnToggle(InputAction.CallbackContext context) => _radio.SetState(!_radio.IsActive);

        private void OnVolumeChanged(InputAction.CallbackContext context)
        {
            float inputValue = context.action.ReadValue<float>();
            // Values within 0.1 of zero are ignored, so a resting axis does not change the volume.
            if (Mathf.Abs(inputValue) <= 0.1f) return;

            var config = Game.Instance.Database.Settings.RadioConfig;
            // Each press steps by the configured delta in the input's direction, clamped between
            // the minimal volume and 1. With volume 0.5 and delta 0.1, a value of +1 gives 0.6 and
            // -1 gives 0.4.
            _radio.Volume = Mathf.Clamp(_radio.Volume + config.VolumeDelta * Mathf.Sign(inputValue), config.MinimalVolume, 1f);
        }
    }
}
