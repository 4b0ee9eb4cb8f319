/*
 * Plays a scripted ambush cutscene next to the player, then teleports the player to a fixed spot
 * while the screen is covered. Input, UI and escape are locked at the start. Held objects are
 * dropped, and a cutscene prefab is spawned just behind the player and turned to the camera's
 * heading. After the timeline's duration, a very short fade-in covers the teleport and the
 * cutscene's destruction. A two-second fade-out then comes before input and escape are released
 * and Completed is raised.
 */
using System.Collections;
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Dalmelix.Managers.GameplayEvents
{
    public class JarzynaAttackGameplayEvent : MonoBehaviour, IGameplayEvent
    {
        [field: SerializeField]
        public UniqueIdentifierSO Identifier { get; private set; }
        
        [SerializeField]
        private GameObject _cutscenePrefab;
        
        [SerializeField]
        private InputContextGroup _inputContext;
        
        [SerializeField]
        private Transform _teleportPosition;
        
        [SerializeField]
        private UnityEvent _completed;
        public UnityEvent Completed => _completed;
        
        public Coroutine Play() => StartCoroutine(PlayCutsceneEnumerator());
        
        private IEnumerator PlayCutsceneEnumerator()
        {
            InputManager.PushContext(_inputContext);
            PolymindGames.UISystem.PlayerUIManager.SetUIState(false);
            InputManager.PushEscapeCallbackLocker(this);
            
            PolymindGames.Player localPlayer = PolymindGames.Player.LocalPlayer;
            var holdingModule = localPlayer.GetModule<IHoldingModule>();
            // The second Drop after the 0.25 s wait catches anything still held after the first
            // call.
            holdingModule.Drop();
            
            yield return new WaitForSeconds(0.25f); //HP indexer hold object buffer
            
            holdingModule.Drop();
            
            Camera characterCamera = Camera.main;
            
            // The position offset is -0.45 times the flattened player forward. With forward (0, 0,
            // 1) the prefab lands 0.45 m behind the player, at (0, 0, -0.45) relative to them. The
            // rotation uses the camera's yaw rather than the player's, so the cutscene faces where
            // the player is looking.
            var cutscene = Instantiate(_cutscenePrefab, 
                localPlayer.transform.position + -0.45f * Vector3.ProjectOnPlane(localPlayer.transform.forward, Vector3.up),
                Quaternion.LookRotation(Vector3.ProjectOnPlane(characterCamera.transform.forward, Vector3.up)));
            
            var timeline = cutscene.GetComponentInChildren<PlayableDirector>();
            timeline.Play();
            
            // Time-based wait on the director's duration in seconds; the director's play state is
            // not checked.
            yield return new WaitForSeconds((float)timeline.duration);
            
            // The 0.03 s fade is given 0.1 s below to finish, so the teleport and Destroy happen
            // while FadeIn has already completed.
            FadeOutUI.FadeIn(0.03f);
            
            yield return new WaitForSeconds(.1f);
            
            //move player
            localPlayer.GetModule<ICharacterMotor>(out var playerMotor);
            // The teleport goes through the character motor module with the target transform's
            // position and rotation.
            playerMotor.Teleport(_teleportPosition.position, _teleportPosition.rotation);
            
            Destroy(cutscene);
            
            // The screen stays as it is for one second after the teleport before the two-second
            // fade-out begins.
            yield return new WaitForSeconds(1);
            
            FadeOutUI.FadeOut(2);
            PolymindGames.UISystem.PlayerUIManager.SetUIState(true);
            yield return new WaitForSeconds(2);
            
            // Input and the escape lock are released only after the fade-out wait, so the player
            // regains control once the fade is done.
            InputManager.PopContext(_inputContext);
            InputManager.PopEscapeCallbackLocker(this);
            
            Completed?.Invoke();
        }
    }
}
