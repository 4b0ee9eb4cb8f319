/*
 * Plays an explosion at the mortar shell in the scene and then reloads the quick save, so the
 * event's result is a reload rather than a continued scene. Input and UI are locked briefly, and
 * the particles and sound are placed at the shell's position. A short FadeIn runs before Completed
 * is raised. Input and UI are then restored just before LoadQuickSave is called.
 */
using System.Collections;
using Dalmelix.Interactables;
using Dalmelix.Player;
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers.GameplayEvents
{
	public class MortarShellExplosionGameplayEvent : MonoBehaviour, IGameplayEvent
	{
		[field: SerializeField]
		public UniqueIdentifierSO Identifier { get; private set; }

		[SerializeField]
		private InputContextGroup _inputContext;
		
		[SerializeField]
		private ParticleSystem _explosionParticles;
		
		[SerializeField]
		private UnityEvent _completed;

		[SerializeField]
		private AudioReference _explosionAudio;
		public UnityEvent Completed => _completed;
		
		public Coroutine Play() => StartCoroutine(PlayCutsceneEnumerator());
		
		private IEnumerator PlayCutsceneEnumerator()
		{
			InputManager.PushContext(_inputContext);
			PolymindGames.UISystem.PlayerUIManager.SetUIState(false);
			
			//give time to take everything
			yield return new WaitForSeconds(0.1f);
			
			// FindAnyObjectByType returns whichever MortarShell instance it finds first. With
			// several shells, which one explodes is not fixed.
			MortarShell shell = FindAnyObjectByType<MortarShell>();
			
			// Particles use identity rotation, so the effect is not aligned with the shell's
			// orientation.
			VFX.ShowParticles(_explosionParticles, shell.transform.position, Quaternion.identity);
			
			_explosionAudio.Play(shell.transform.position);
			
			yield return new WaitForSeconds(0.25f);
			
			// The 0.5 s wait below gives this 0.4 s FadeIn time to finish before the reload.
			FadeOutUI.FadeIn(0.4f);

			yield return new WaitForSeconds(0.5f);
			
			// Completed is raised while the input context is still pushed and the UI still hidden,
			// so listeners run before any state is restored.
			Completed?.Invoke();
			
			InputManager.PopContext(_inputContext);
			PolymindGames.UISystem.PlayerUIManager.SetUIState(true);
			// The quick save is loaded last, after input and UI are restored.
			MELRALIX.Game.Instance.SaveManager.LoadQuickSave();
		}
	}
}
