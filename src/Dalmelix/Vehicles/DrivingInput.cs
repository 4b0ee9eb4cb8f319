/*
 * Reads the player's vehicle controls and feeds them into the character's driving module. The
 * module is looked up when the behaviour is enabled. Enabling input turns on the move, brake and
 * camera actions and hooks the leave and switch-camera buttons to module calls; disabling input
 * undoes both. Each input tick polls the continuous actions and passes them on, so the module
 * holds the latest frame's values.
 */
using UnityEngine;
using PolymindGames.InputSystem;
using PolymindGames.InputSystem.Behaviours;
using UnityEngine.InputSystem;

namespace Dalmelix.Vehicles
{
    public class DrivingInput : CharacterInputBehaviour
    {
        [SerializeField]
        private InputActionReference _moveInput;
        [SerializeField]
        private InputActionReference _brakeInput;
        [SerializeField]
        private InputActionReference _leaveInput;
        [SerializeField]
        private InputActionReference _cameraInput;
        [SerializeField]
        private InputActionReference _switchCameraInput;
        public InputActionReference LeaveInput => _leaveInput;
        public InputActionReference SwitchCameraInput => _switchCameraInput;
        private IDrivingModule _drivingModule;

        /// <summary>
        /// Caches the driving module from the character. Every callback below goes through it, so
        /// this must run before input is enabled.
        /// </summary>
        protected override void OnBehaviourEnabled(PolymindGames.ICharacter character)
        {
            character.GetModule(out _drivingModule);
        }
        protected override void OnInputEnabled()
        {
            // Clears the module's stored values first, so nothing left from an earlier session
            // drives the vehicle.
            _drivingModule.ResetInput();

            InputHelper.Enable(_brakeInput);
            InputHelper.Enable(_moveInput);
            InputHelper.Enable(_cameraInput);
            InputHelper.RegisterPerformed(_leaveInput, OnLeaveInputPerformed);
            InputHelper.RegisterPerformed(_switchCameraInput, OnSwitchCameraPerformed);
        }
        protected override void OnInputDisabled()
        {
            // Zeroes the stored values so the vehicle doesn't keep accelerating or steering on the
            // last input after input stops.
            _drivingModule.ResetInput();

            InputHelper.TryDisable(_brakeInput);
            InputHelper.TryDisable(_moveInput);
            InputHelper.TryDisable(_cameraInput);
            InputHelper.UnregisterPerfomed(_leaveInput, OnLeaveInputPerformed);
            InputHelper.UnregisterPerfomed(_switchCameraInput, OnSwitchCameraPerformed);
        }
        protected override void TickInput()
        {
            if (IsContextEnabled() == false)
            {
                return;
            }

            Vector2 move = _moveInput.action.ReadValue<Vector2>();
            float brake = _brakeInput.action.ReadValue<float>();
            // Look deltas are scaled down tenfold, e.g. (20, -10) becomes (2, -1).
            Vector2 camera = _cameraInput.action.ReadValue<Vector2>() * 0.1f;

            _drivingModule.MovementInput(move, brake);
            _drivingModule.CameraInput(camera);
        }
        private void OnLeaveInputPerformed(InputAction.CallbackContext context)
        {
            _drivingModule.LeaveVehicle();
        }
        private void OnSwitchCameraPerformed(InputAction.CallbackContext context)
        {
            _drivingModule.SwitchCamera();
        }
    }
}
