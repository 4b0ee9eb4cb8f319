/*
 * Plays a scripted burning-potato cutscene in front of the player and raises Completed when it
 * ends. Play starts a coroutine that locks input and hides the player UI, then drops any held
 * object. It activates the scene root and aligns the cutscene with the live Cinemachine camera. It
 * then starts the timeline, spawns a burning potato partway through, and waits for the timeline to
 * stop. Teardown runs in reverse and ends by hiding the root again. Awake hides the root first, so
 * nothing in it is visible until Play activates it.
 */
using System.Collections;
using Cinemachine;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Dalmelix.Managers.GameplayEvents
{
	public class BurningPotatoGameplayEvent : MonoBehaviour, IGameplayEvent
	{
		[field: SerializeField]
		public UniqueIdentifierSO Identifier { get; private set; }

		[FormerlySerializedAs("_cutscene")]
		[SerializeField]
		private GameObject _root;

		[SerializeField]
		private GameObject _cutscene;
		[SerializeField]
		private GameObject _potatoPrefab;

		[SerializeField]
		private ParticleSystem _flamesParticles;
		
		[SerializeField]
		private float _spawnPotatoDelay;

		[SerializeField]
		private Vector3 _spawnPotatoOffset;
		
		[SerializeField]
		private InputContextGroup _inputContext;
		
		[SerializeField]
		private UnityEvent _completed;
		public UnityEvent Completed => _completed;

		private void Awake()
		{
			_root.SetActive(false);
		}

		public Coroutine Play() => StartCoroutine(PlayCutsceneEnumerator());

		private IEnumerator PlayCutsceneEnumerator()
		{
			InputManager.PushContext(_inputContext);
			PlayerUIManager.SetUIState(false);

			PolymindGames.Player player = PolymindGames.Player.LocalPlayer;
			var zoomHandler = player.GetModule<ICameraFOVHandler>();
			var lookHandler = player.GetModule<ILookHandler>();
			var holdingModule = player.GetModule<Dalmelix.Player.IHoldingModule>();
			
			// Drop is called once here and again after the 0.25 s wait, so anything still held
			// after the first release is dropped before the camera takes over.
			holdingModule.Drop();
			lookHandler.SetZoom(false);

			yield return new WaitForSeconds(0.25f); // bufor na zrzucenie obiektów

			holdingModule.Drop();
			
			yield return new WaitForSeconds(0.25f);  // bufor chwilī na hp index
			
			//activate objects and move cutscene
			_root.SetActive(true);
			// Brain index 0 supplies the camera the player is looking through, so the cutscene
			// opens from the player's current viewpoint.
			Transform cameraTransform = CinemachineCore.Instance.GetActiveBrain(0).ActiveVirtualCamera.VirtualCameraGameObject.transform;
			_cutscene.transform.position = cameraTransform.position;
			// Projecting forward onto the ground plane keeps only the yaw. A camera tilted down
			// still gives an upright cutscene rig facing the same compass heading.
			_cutscene.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(cameraTransform.forward, Vector3.up));
			
			CinemachineVirtualCamera cutsceneCamera = _cutscene.GetComponentInChildren<CinemachineVirtualCamera>();
			// The cutscene camera is registered with the FOV handler for the timeline's length and
			// unregistered once the timeline leaves the Playing state.
			zoomHandler.RegisterVirtualCamera(cutsceneCamera);
			
			PlayableDirector timeline = _cutscene.GetComponentInChildren<PlayableDirector>();
			timeline.Play();
			// _spawnPotatoDelay is counted from timeline.Play, so it lines the potato spawn up
			// with the timeline's own timing.
			yield return new WaitForSeconds(_spawnPotatoDelay);
			
			//spawn potato
			GameObject spawnedPotato  = Instantiate(_potatoPrefab, _cutscene.transform.TransformPoint(_spawnPotatoOffset), Quaternion.identity);
			if (spawnedPotato.TryGetComponent(out Rigidbody spawnBody))
			{
				// Unity angular velocity is in radians per second, so this spins the potato
				// quickly about the X and Z axes.
				spawnBody.angularVelocity = new Vector3(45, 0, 45);
				// The start velocity equals the gravity vector, for example (0, -9.81, 0) m/s with
				// default settings, so the potato is already falling as it appears.
				spawnBody.linearVelocity = Physics.gravity;
			}

			// Parenting the flames to the potato makes them follow it as it falls.
			ParticleSystem spawnedFlame = Instantiate(_flamesParticles, spawnedPotato.transform);
			spawnedFlame.transform.Reset();
			spawnedFlame.Play();

			//wait till timeline is completed
			yield return new WaitWhile(() => timeline.state == PlayState.Playing);
			
			//deactivate objects
			zoomHandler.UnregisterVirtualCamera(cutsceneCamera);
			// A priority of -1 lets Cinemachine blend back to any camera with a higher priority,
			// even after the camera is unregistered.
			cutsceneCamera.Priority = -1;
			PlayerUIManager.SetUIState(true);
			InputManager.PopContext(_inputContext);
			
			// StopEmitting lets live particles fade out naturally. The 3 s delayed Destroy removes
			// the flame object after that.
			spawnedFlame.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			Destroy(spawnedFlame.gameObject, 3);

			// The extra second keeps the root active while the camera blends back, before it is
			// hidden.
			yield return new WaitForSeconds(1f);
			
			_root.SetActive(false);
			
			Completed?.Invoke();
		}
	}
}
