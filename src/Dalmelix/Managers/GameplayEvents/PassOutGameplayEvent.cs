/*
 * Plays a pass-out cutscene as a coroutine. It blocks input by pushing an input context, hides the
 * player UI and fades the screen, drops the held item, and teleports the player to a set
 * transform. It then fades back in, restores the UI and input, and finally raises Completed. Play
 * returns the Coroutine so that callers can yield until the whole sequence, about 5.1 seconds, has
 * finished.
 */
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using PolymindGames;
using Dalmelix.Player;
using System.Collections;

namespace Dalmelix.Managers.GameplayEvents
{
    public class PassOutGameplayEvent : MonoBehaviour, IGameplayEvent
    {
        [field: SerializeField] public UniqueIdentifierSO Identifier { get; private set; }
        [SerializeField] private InputContextGroup _inputContext;
        [SerializeField] private Transform _teleportPosition;

        [SerializeField] private UnityEvent _completed;
        public UnityEvent Completed => _completed;

        public Coroutine Play()
        {
            return StartCoroutine(PlayCutsceneEnumerator());
        }

        private IEnumerator PlayCutsceneEnumerator()
        {
            // Pushing here is paired with the pop at the end; if the coroutine is stopped partway
            // through, the context stays pushed and the UI stays hidden.
            InputManager.PushContext(_inputContext);
            PlayerUIManager.SetUIState(false);

            FadeOutUI.FadeIn(1f);

            var holdingModule = PolymindGames.Player.LocalPlayer.GetModule<IHoldingModule>();

            // The one-second wait matches the FadeIn duration above, so the drop and the teleport
            // happen only after that fade has run.
            yield return new WaitForSeconds(1f);

            holdingModule.Drop();

            yield return new WaitForSeconds(0.1f);

            PolymindGames.Player.LocalPlayer.GetModule<ICharacterMotor>(out var characterMotor);
            // The player takes both the position and the rotation of _teleportPosition.
            characterMotor.Teleport(_teleportPosition.position, _teleportPosition.rotation);

            yield return new WaitForSeconds(2f);

            // The two-second wait below matches this fade duration, so input returns only after
            // the fade has finished.
            FadeOutUI.FadeOut(2);
            PlayerUIManager.SetUIState(true);

            yield return new WaitForSeconds(2f);

            InputManager.PopContext(_inputContext);

            Completed?.Invoke();
        }
    }
}
