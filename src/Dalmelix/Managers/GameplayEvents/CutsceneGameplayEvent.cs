/*
 * Loads a timeline cutscene from an Addressables reference, plays it for its full duration and
 * releases it, wrapped in screen fades. Input is redirected and the player UI hidden for the whole
 * run. Escape is blocked only during the fade-in and the asynchronous load, and is unblocked
 * before the timeline starts. Completed is raised after the fade-out wait and after input is
 * restored.
 */
using System.Collections;
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Dalmelix.Managers.GameplayEvents
{
	public class CutsceneGameplayEvent : MonoBehaviour, IGameplayEvent
	{
		[field: SerializeField]
		public UniqueIdentifierSO Identifier { get; private set; }

		[Header("Data")]
		[SerializeField]
		private AssetReference _timelineReference;
		
		[SerializeField]
		private InputContextGroup _inputContext;
		
		[SerializeField]
		private float _fadeInDuration = 0.3f;
		
		[SerializeField]
		private float _fadeOutDuration = 0.3f;

		[Header("Events")]
		[SerializeField]
		private UnityEvent _completed;
		public UnityEvent Completed => _completed;
		
		public Coroutine Play() => StartCoroutine(PlayCutsceneEnumerator());
		
		private IEnumerator PlayCutsceneEnumerator()
		{
			InputManager.PushContext(_inputContext);
			PolymindGames.UISystem.PlayerUIManager.SetUIState(false);
			InputManager.PushEscapeCallbackLocker(this);
			
			FadeOutUI.FadeIn(_fadeInDuration);
			
			// Waiting for exactly _fadeInDuration means the cutscene is loaded and instantiated
			// only after the fade-in has had its full duration.
			yield return new WaitForSeconds(_fadeInDuration);
			
			PolymindGames.Player localPlayer = PolymindGames.Player.LocalPlayer;
			// The instance is spawned at the world origin with no rotation, so the timeline prefab
			// has to hold its own world placement.
			var asyncOperation = _timelineReference.InstantiateAsync(Vector3.zero, Quaternion.identity);
			
			// Yielding the async operation handle suspends the coroutine until loading and
			// instantiation finish.
			yield return asyncOperation;
			
			InputManager.PopEscapeCallbackLocker(this);
			
			GameObject cutscene = asyncOperation.Result;

			PlayableDirector timeline = cutscene.GetComponentInChildren<PlayableDirector>();
			timeline.Play();
			
			// The timeline's duration is a double in seconds, cast to float for WaitForSeconds.
			// The wait is time-based and does not check the director's state.
			yield return new WaitForSeconds((float) timeline.duration);
			
			localPlayer.GetModule<ICharacterMotor>(out _);
			
			// ReleaseInstance destroys the instantiated cutscene, and ReleaseAsset then drops the
			// reference's loaded asset.
			_timelineReference.ReleaseInstance(cutscene);
			_timelineReference.ReleaseAsset();
			
			yield return new WaitForSeconds(.2f);
			
			// The UI is shown again as the fade-out starts, but input is only restored after the
			// fade-out wait.
			FadeOutUI.FadeOut(_fadeOutDuration);
			PolymindGames.UISystem.PlayerUIManager.SetUIState(true);

			yield return new WaitForSeconds(_fadeOutDuration);
			
			InputManager.PopContext(_inputContext);
			
			Completed?.Invoke();
		}
	}
}
