/*
 * Puts the character into and out of a vehicle and stores the driving values set by the input
 * behaviour while possessed. PossessVehicle links the vehicle to this module, switches off the
 * character's motor and damage receiving, locks grabbing and hover interaction and pushes the
 * driving input and UI contexts. LeaveVehicle reverses each of these steps and teleports the
 * character to the vehicle's leave point. A shared cooldown spaces entering and leaving, and the
 * input methods update the public values each tick.
 */
using PolymindGames;
using UnityEngine.InputSystem;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Events;
using PolymindGames.UISystem;
using PolymindGames.InputSystem;
using Dalmelix.Player;
using Dalmelix.Interactables.Slots;

namespace Dalmelix.Vehicles
{
    public class DrivingModule : CharacterBehaviour, IDrivingModule, PG.IVehicleControl
    {
        [SerializeField]
        [Header("Input")]
        private InputContextGroup _inputContext;
        [SerializeField]
        [Header("UI")]
        private UIContextGroup _uiContext;

        private IDriveableVehicle _vehicle;

        private ICharacterMotor _motor;
        private ICharacterDamageReceiver _hibox;
        private IGrabbingHandler _grabbingHandler;
        private IInteractionHandler _interactionHandler;

        /// <summary>
        /// Shared by entering and leaving and constructed with 1.5. Possessing consumes it with the
        /// vehicle's own LeaveDelay, so the player cannot leave right after getting in.
        /// </summary>
        private readonly Cooldown _enterLeaveCooldown = new Cooldown(1.5f);

        public float Acceleration { get; private set; }
        public float BrakeReverse { get; private set; }
        public float Horizontal { get; private set; }
        public float Pitch { get; private set; }
        public bool HandBrake { get; private set; }
        public bool Boost { get; private set; }
        public Vector2 ViewDelta { get; private set; }

        public event UnityAction<IDriveableVehicle> VehiclePossessed;
        public event UnityAction<IDriveableVehicle> VehicleLeft;

        protected override void OnBehaviourEnabled()
        {
            GetModule(out _motor);
            GetModule(out _hibox);
            GetModule(out _grabbingHandler);
            GetModule(out _interactionHandler);
        }

        public void PossessVehicle(IDriveableVehicle vehicle)
        {
            if (!_enterLeaveCooldown.IsReady)
            {
                return;
            }

            if (!vehicle.CanBePossessed)
            {
                return;
            }

            _vehicle = vehicle;
            // The vehicle gets this module as its control. It is cleared again on leaving, so the
            // vehicle is no longer linked to these values.
            _vehicle.VehicleControl = this;

            _vehicle.OnVehiclePossessed(Character);

            // Turning off the motor's simulation and the hitbox stops the character from moving or
            // taking damage while seated.
            _motor.SetSimulationState(false);
            _hibox.SetReceivingState(false);

            _enterLeaveCooldown.Consume(_vehicle.LeaveDelay);
            _grabbingHandler.AddGrabbingLocker(this);
            _interactionHandler.AddHoverLocker(this);

            InputManager.PushContext(_inputContext);
            PlayerUIManager.PushContext(_uiContext);

            VehiclePossessed?.Invoke(vehicle);
        }
        public void LeaveVehicle()
        {
            if (_vehicle == null)
            {
                return;
            }

            if (!_enterLeaveCooldown.IsReady)
            {
                return;
            }

            // Leaving is refused while the vehicle moves faster than 3 units per second; at 3.5,
            // for example, the call just returns.
            if (_vehicle.Rigidbody.linearVelocity.magnitude > 3)
            {
                return;
            }

            // The no-argument Consume is used here, unlike the vehicle-specific delay used when
            // entering.
            _enterLeaveCooldown.Consume();

            Transform leaveTransform = _vehicle.LeaveTransform;
            // The leave point and the vehicle are kept in locals because _vehicle is cleared
            // below, and the VehicleLeft event still needs the vehicle.
            IDriveableVehicle leftVehicle = _vehicle;
            _vehicle.OnVehicleLeave();
            _vehicle.VehicleControl = null;
            _vehicle = null;
            _motor.SetSimulationState(true);
            _hibox.SetReceivingState(true);

            // The leave point is passed through PhysicsHelpers with the character's own layer mask
            // to get the position the character is teleported to.
            Vector3 probableSavePosition = PhysicsHelpers.FindSafePositionPenetrated(_motor.gameObject, 
                leaveTransform.position, leaveTransform.rotation, PhysicsHelpers.SafeDirections, 0.25f, _motor.gameObject.GetPhysicsLayerMask());

            _motor.Teleport(probableSavePosition, leaveTransform.rotation);

            _grabbingHandler.RemoveGrabbingLocker(this);
            _interactionHandler.RemoveHoverLocker(this);

            InputManager.PopContext(_inputContext);
            PlayerUIManager.PopContext(_uiContext);

            VehicleLeft?.Invoke(leftVehicle);
        }

        public void MovementInput(Vector2 move, float brake)
        {
            // The forward/back axis splits into two 0..1 values. y = 0.6 gives Acceleration 0.6
            // and BrakeReverse 0; y = -0.4 gives 0 and 0.4. Horizontal passes through unclamped,
            // and the hand brake counts as held above 0.1.
            Acceleration = Mathf.Clamp01(move.y);
            BrakeReverse = Mathf.Clamp01(-move.y);
            Horizontal = move.x;
            HandBrake = brake > 0.1f;
        }
        public void CameraInput(Vector2 delta)
        {
            ViewDelta = delta;
        }
        public void SwitchCamera()
        {
            _vehicle.SwitchCamera();
        }
        /// <summary>
        /// Called by the input behaviour whenever driving input is enabled or disabled, so every
        /// value, including Pitch and Boost, returns to rest.
        /// </summary>
        public void ResetInput()
        {
            Acceleration = 0;
            BrakeReverse = 0;
            Horizontal = 0;
            Pitch = 0;
            HandBrake = false;
            Boost = false;
            ViewDelta = Vector2.zero;
        }
    }
}
