/*
 * Adapts a BikeController to the IDriveableVehicle contract by passing through its rigidbody,
 * wheel colliders, leave point and vehicle control. RequestPossess checks that possession is
 * allowed and that the local player's hands are empty, then hands the work to the character's
 * IDrivingModule. OnVehiclePossessed and OnVehicleLeave are a matched pair: they set Owner and
 * IsPossessed, attach or detach the camera controller, add or remove this object as a save-manager
 * locker, raise PossessedChanged, and start or stop the engine. Unstuck runs a multi-frame
 * coroutine that lifts and levels the bike, and blocks possession until it is grounded again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Generics;
using Dalmelix.Interactables;
using Dalmelix.Level;
using Dalmelix.Managers;
using Dalmelix.Player;
using MELRALIX;
using PG;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;


namespace Dalmelix.Vehicles
{
	public class BikeVehicleController : MonoBehaviour, IDriveableVehicle
	{
		/// <summary>
		/// Backing value for CanBePossessed, set in the inspector; the property setter also pushes
		/// it to the possess interactable.
		/// </summary>
		[SerializeField]
		private bool _canBePossessed = true;


		public Character Owner { get; set; }

		public bool IsPossessed { get; set; }

		public UnityEngine.Rigidbody Rigidbody => _controller.RB;

		public Transform LeaveTransform => _leaveTransform;

		public IEnumerable<WheelCollider> WheelsColliders => _controller.Wheels.Select(x => x.WheelCollider);

		/// <summary>
		/// Reuses the controller's engine-start delay as the leave delay.
		/// </summary>
		public float LeaveDelay => _controller.StartEngineDellay;

		public bool CanBePossessed
		{
			get => _canBePossessed;
			set
			{
				_canBePossessed = value;
				// Keeps the possess prompt in step with the flag, so the prompt is off whenever
				// possession is off, for example during Unstuck.
				_possessInteractable.InteractionEnabled = value;
			}
		}

		public event UnityAction PossessedChanged;

		[SerializeField]
		private Transform _leaveTransform;

		[SerializeField]
		private ExtendedInteractable _possessInteractable;

		[SerializeField]
		private BikeController _controller;

		private CameraController _cameraController;

		private readonly Cooldown _switchCameraCooldown = new Cooldown(0.5f);

		private void Start()
		{
			// While gameplay is loading, the interactable's state is left alone; otherwise it is
			// synced to the serialized flag.
			if (!GameplayManager.IsLoading)
			{
				_possessInteractable.InteractionEnabled = CanBePossessed;
			}

			// Searches inactive objects too, so a camera controller on a disabled object is still
			// found.
			_cameraController = FindAnyObjectByType<CameraController>(FindObjectsInactive.Include);
		}

		public PG.IVehicleControl VehicleControl { get => _controller.VehicleControl; set => _controller.VehicleControl = value; }

		public void SwitchCamera()
		{
		}

		/// <summary>
		/// False when possession is disabled, when the local player has no holding module, or when
		/// that module is holding something.
		/// </summary>
		public bool IsReadyToDrive()
		{
			return CanBePossessed
				&& PolymindGames.Player.LocalPlayer.TryGetModule(out IHoldingModule holdingModule)
				&& holdingModule.IsHolding == false;
		}

		public void RequestPossess(ICharacter character)
		{
			if (!CanBePossessed)
			{
				return;
			}

			if (!IsReadyToDrive())
			{
				return;
			}

			// A character without a driving module is ignored, so nothing changes.
			if (character.TryGetModule(out IDrivingModule drivingModule))
			{
				drivingModule.PossessVehicle(this);
			}
		}

		public void OnVehiclePossessed(Character character)
		{
			Owner = character;
			IsPossessed = true;
			_cameraController.Initialize(_controller);
			_cameraController.ForceFirstPersonCamera();
			_switchCameraCooldown.Consume();
			// This locker is removed again in OnVehicleLeave; every possess must be followed by a
			// leave to release it.
			Game.Instance.SaveManager.AddLocker(this);
			PossessedChanged?.Invoke();

			// The engine is started a quarter second after possession, and only if it is not
			// already running.
			this.InvokeAction(0.25f, () =>
			{
				if (_controller.EngineIsOn == false)
				{
					_controller.StartEngine();
				}
			});
		}

		public void OnVehicleLeave()
		{
			Owner = null;
			IsPossessed = false;
			_cameraController.Uninitialize();
			Game.Instance.SaveManager.RemoveLocker(this);
			PossessedChanged?.Invoke();

			// The engine stops after listeners have seen the ownership change.
			_controller.StopEngine();
		}

		public void Unstuck()
		{
			StartCoroutine(UnstuckEnumerator());
		}

		private IEnumerator UnstuckEnumerator()
		{
			Game.Instance.SaveManager.AddLocker(this);
			CanBePossessed = false;

			// Kinematic mode stops physics from fighting the teleport; a frame passes before the
			// move.
			_controller.RB.isKinematic = true;
			yield return null;
			// Moves the bike 1 unit up and 2 units back along its facing, for example from (0,0,0)
			// facing +Z to (0,1,-2).
			_controller.position += Vector3.up * 1f - _controller.transform.forward * 2f;

			var euler = _controller.transform.rotation.eulerAngles;
			// Keeps pitch and yaw and clears roll, so a bike lying on its side is stood upright.
			_controller.rotation = Quaternion.Euler(
				euler.x, euler.y, 0);

			yield return null;
			_controller.RB.isKinematic = false;
			yield return new WaitForSeconds(0.1f);

			// Waits as long as needed for the controller to report ground contact, then a further
			// 0.1 s, before allowing possession again.
			while (_controller.VehicleIsGrounded == false)
			{
				yield return null;
			}

			yield return new WaitForSeconds(0.1f);
			CanBePossessed = true;

			// Releases the locker taken at the start of the coroutine.
			Game.Instance.SaveManager.RemoveLocker(this);
		}

		UnityEngine.GameObject IBehaviour.gameObject => gameObject;

		UnityEngine.Transform IBehaviour.transform => transform;
	}
}
