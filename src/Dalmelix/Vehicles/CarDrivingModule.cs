/*
 * Controls driving possession of a car: entering, leaving, and a teleport sequence that briefly
 * treats the car as driven. These paths toggle the same shared pieces: driving colliders, physics
 * (kinematic rigidbody plus wheel state), the camera controller, engine start/stop, a save-manager
 * lock, and the possessed/leaved events. EnableModule must run first, because it fetches the
 * sibling structure, body and jack modules and the camera controller that later methods
 * dereference. RequestPossess gates entry on availability, repair state, jack state and the local
 * player's hands before handing off to the character's driving module.
 */
using Cinemachine;
using DG.Tweening;
using Dalmelix.Managers;
using Dalmelix.Player;
using MELRALIX.Audio;
using MELRALIX;
using PG;
using PolymindGames;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Dalmelix.Vehicles
{
    public class CarDrivingModule : CarModule, ICarDrivingModule
    {
        [SerializeField]
        private Collider[] _drivingColliders;

        [SerializeField]
        private List<WheelReference> _wheels;

        [SerializeField]
        private GameObject _drivingInteractionObject;

        [SerializeField]
        private CarSlotIdentifier[] _closingInteractable;

        [SerializeField]
        private CarSlotIdentifier[] _openInteractable;

        [field: SerializeField]
        public Transform LeaveTransform { get; private set; }



        [SerializeField]
        private CarController _controller;

        [SerializeField]
        private VehicleDamageController _damageController;

        [SerializeField]
        private AudioReference _enterAudio;

        [SerializeField]
        private AudioReference _exitAudio;

        [SerializeField]
        private UnityEvent _onVehiclePossessed;

        [SerializeField]
        private UnityEvent _onVehicleLeaved;

        public UnityEvent OnCarPossessable;

        public Rigidbody Rigidbody => _controller.RB;

        public Car Car => base.Car;

        public VehicleDamageController DamageController => _damageController;

        /// <summary>
        /// Projected lazily, so each enumeration reads the current wheel list.
        /// </summary>
        public IEnumerable<WheelCollider> WheelsColliders => _wheels.Select(x=>x.Wheel.WheelCollider);

        public Character Owner { get;  set; }
        public bool IsPossessed { get; set; }
        /// <summary>
        /// Falls back to 0.25 seconds when no enter audio is assigned.
        /// </summary>
        public float EnterAudioDelay => _enterAudio?.Duration ?? 0.25f;
        /// <summary>
        /// Sum of engine start delay, enter audio and a 0.25 s margin; e.g. StartEngineDellay 1 and
        /// audio 0.5 give 1.75.
        /// </summary>
        public float LeaveDelay => _controller.StartEngineDellay + EnterAudioDelay + 0.25f;


        private ICarBodyModule _bodyModule;
        private ICarJackModule _jackModule;
        private ICarStructureModule _structureModule;

        private CameraController _cameraController;
        private readonly List<Collider> _disabledColliders = new(30);
        /// <summary>
        /// Throttles SwitchCamera to one switch per 0.5 s; possession also consumes it, so no
        /// switch happens in the first 0.5 s after entering.
        /// </summary>
        private readonly Cooldown _switchCameraCooldown = new(0.5f);

        public event UnityAction PossessedChanged;

        /// <summary>
        /// Forwards to the serialized UnityEvent, so code subscribers and inspector listeners fire
        /// from the same Invoke.
        /// </summary>
        public event UnityAction VehiclePossessed
        {
            add => _onVehiclePossessed.AddListener(value);

            remove => _onVehiclePossessed.RemoveListener(value);
        }

        public event UnityAction VehicleLeaved
        {
            add => _onVehicleLeaved.AddListener(value);

            remove => _onVehicleLeaved.RemoveListener(value);
        }


        public IVehicleControl VehicleControl { get => _controller.VehicleControl; set => _controller.VehicleControl = value; }
        public bool CanBePossessed { get; private set; } = true;

        public override void EnableModule(Car car)
        {
            base.EnableModule(car);

            // Stored modules are used later by IsRepaired, IsCarJackMounted and the interactable
            // loops.
            car.GetModule(out _structureModule);
            car.GetModule(out _bodyModule);
            car.GetModule(out _jackModule);

            // Driving colliders stay off except while possessed or during a teleport.
            SetDrivingColliders(false);
            _cameraController = FindAnyObjectByType<CameraController>(FindObjectsInactive.Include);

            // Physics is turned off only after loading completes, or one second later when not
            // loading, leaving the parked car kinematic.
            if (GameplayManager.IsLoading)
                GameplayManager.LoadingFinished += () => SetPhysics(false);
            else
                this.InvokeAction(1f, () => SetPhysics(false));
        }

        public Transform GetWheelView(WheelIdentifier wheelIdentifier)
        {
            var wheelReference = _wheels.Find(x => x.Identifier == wheelIdentifier);
            if (wheelReference == null)
                return null;

            var wheelView = wheelReference.Wheel.WheelView;

            // Returns the view's first child if it has one, otherwise the view itself; null when
            // no entry matches the identifier (the first match is used).
            return wheelView.childCount > 0 ? wheelView.GetChild(0) : wheelView;
        }

        public void OnVehiclePossessed(Character character)
        {
            Owner = character;
            IsPossessed = true;
            _cameraController.Initialize(_controller);

            // Interactables listed in _closingInteractable are disabled one second after entering.
            this.InvokeAction(1f, CloseInteractables);

            _switchCameraCooldown.Consume();
            // Locks saving while driven; the matching RemoveLocker happens in OnVehicleLeave.
            Game.Instance.SaveManager.AddLocker(this);

            PossessedChanged?.Invoke();
            _onVehiclePossessed?.Invoke();

            SetDrivingColliders(true);
            SetPhysics(true);

            var audio = _enterAudio?.Play(transform.position);
            // Waits the enter clip's duration if it is playing, else 0.25 s, then starts the
            // engine only if it is not already running.
            var delay = audio == null || !audio.IsPlaying ? 0.25f : audio.Duration;

            this.InvokeAction(delay, () => { if (!_controller.EngineIsOn) _controller.StartEngine(); });
        }

        public void OnVehicleLeave()
        {
            Owner = null;
            IsPossessed = false;

            SetDrivingColliders(false);

            // Re-enables only the slots in _openInteractable that are occupied and hold an
            // interactable part; this list is separate from the one closed on entry.
            foreach (var slot in _openInteractable)
                if (_structureModule.TryGetSlot(slot, out var carSlot) && carSlot.IsOccupied && carSlot.CarPart.IsInteractable)
                    carSlot.CarPart.Interactable.SetState(true);

            // Disabling physics makes the rigidbody kinematic again, so the parked car stays put.
            SetPhysics(false);

            _cameraController.Uninitialize();

            PossessedChanged?.Invoke();
            _onVehicleLeaved?.Invoke();
            _controller.StopEngine();

            _exitAudio?.Play(transform.position);

            Game.Instance.SaveManager.RemoveLocker(this);
        }


        public void SetPossessionAvailability(bool available)
        {
            CanBePossessed = available;
            _drivingInteractionObject.SetActive(available);
        }

        public void SwitchCamera()
        {
            if (!_switchCameraCooldown.IsReady)
                return;

            _switchCameraCooldown.Consume();
            _cameraController.SetNextCamera();
        }

        public void RequestPossess(ICharacter character)
        {
            // Silently ignored when any gate fails or the character has no IDrivingModule; the
            // driving module performs the actual possession.
            if (!CanBePossessed) return;
            if (!IsReadyToDrive()) return;

            if(character.TryGetModule<IDrivingModule>(out var module))
            {
                module.PossessVehicle(this);
            }
        }

        public bool IsRepaired() => _structureModule.IsRepaired();

        public bool IsCarJackMounted() => _jackModule.IsCarJackMounted;

        /// <summary>
        /// Checks the local player rather than the requesting character; false when that player has
        /// no holding module.
        /// </summary>
        public bool PlayerHaveEmptyHands()
            => PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holdingModule) && !holdingModule.IsHolding;

        public bool IsReadyToDrive() => IsRepaired() && !IsCarJackMounted() && PlayerHaveEmptyHands();

        // Public Methods
        public void MakeCarPossessable()
        {
            SetPossessionAvailability(true);
            OnCarPossessable?.Invoke();
        }


        // Private Methods
        private void CloseInteractables()
        {
            foreach (var slot in _closingInteractable)
                if (_structureModule.TryGetSlot(slot, out var carSlot) && carSlot.IsOccupied && carSlot.CarPart.IsInteractable)
                    carSlot.CarPart.Interactable.SetState(false);
        }

        private void SetDrivingColliders(bool state)
        {
            foreach (var collider in _drivingColliders)
                collider.enabled = state;
        }

        private void SetPhysics(bool state)
        {
            if (_controller == null)
                return;

            // Kinematic whenever physics is off, and wheels follow the same state.
            _controller.RB.isKinematic = !state;

            foreach (var wheel in _controller.Wheels)
                wheel.SetState(state);
        }


        public void Unstuck()
        {
            // Places the car 2 units behind and 1 unit above with roll cleared; e.g. at the origin
            // facing +Z the target is (0, 1, -2).
            var newPosition = _controller.position + -_controller.transform.forward * 2f + Vector3.up * 1f;
            var newRotation = Quaternion.Euler(_controller.rotation.eulerAngles.x, _controller.rotation.eulerAngles.y, 0);

            StartCoroutine(TeleportEnumerator(newPosition, newRotation));
        }

        public void Teleport(Vector3 position, Quaternion rotation)
        {
            StartCoroutine(TeleportEnumerator(position, rotation));
        }

        /// <summary>
        /// Locks saving and blocks possession, raises the possessed events so listeners treat the
        /// car as driven, and freezes physics. It waits a frame, sets the pose with zero roll,
        /// waits another frame and restores physics. It then waits 0.1 s, loops each frame until
        /// VehicleIsGrounded, waits 0.1 s more, and finally reverts colliders, physics, events,
        /// availability and the lock.
        /// </summary>
        private IEnumerator TeleportEnumerator(Vector3 position, Quaternion rotation)
        {
            Game.Instance.SaveManager.AddLocker(this);
            CanBePossessed = false;

            PossessedChanged?.Invoke();
            _onVehiclePossessed?.Invoke();

            SetDrivingColliders(true);
            SetPhysics(false);

            yield return null;

            var angles = rotation.eulerAngles;
            _controller.position = position;
            _controller.rotation = Quaternion.Euler(angles.x, angles.y, 0);

            yield return null;

            SetPhysics(true);

            yield return new WaitForSeconds(0.1f);

            while (!_controller.VehicleIsGrounded)
                yield return null;

            yield return new WaitForSeconds(0.1f);

            SetDrivingColliders(false);
            SetPhysics(false);

            PossessedChanged?.Invoke();
            _onVehicleLeaved?.Invoke();

            CanBePossessed = true;
            Game.Instance.SaveManager.RemoveLocker(this);
        }

        [Serializable]
        private class WheelReference
        {
            public WheelIdentifier Identifier;
            public Wheel Wheel;
        }

        /// <summary>
        /// Explicit IBehaviour members expose the component's own GameObject and Transform.
        /// </summary>
        GameObject IBehaviour.gameObject => gameObject;

        Transform IBehaviour.transform => transform;
    }
}
