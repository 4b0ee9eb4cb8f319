/*
 * Runs a timed screen blackout in one coroutine: the shared overlay fades to opaque, the first
 * callback runs, it waits the given seconds, fades back to clear and runs the second callback.
 */
using System.Collections;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Player
{
    public class CameraEffectsHandler : CharacterBehaviour, ICameraEffectsHandler
    {
        private Coroutine m_FadeOutCoroutine;

        public void Fade(float duration, UnityAction onFadedIn = null, UnityAction onFadedOut = null)
        {
            // Calling Fade again stops a sequence still running, so that sequence's remaining
            // callbacks are skipped.
            this.TryStopCoroutine(ref m_FadeOutCoroutine);
            m_FadeOutCoroutine = StartCoroutine(FadeOutEnumerator(duration, onFadedIn, onFadedOut));
        }

        private IEnumerator FadeOutEnumerator(float duration, UnityAction onFadedIn, UnityAction onFadedOut)
        {
            bool step = false;
            FadeOutUI.FadeIn(() => step = true);
            yield return new WaitUntil(() => step);
            // Reset so the second wait holds until the fade-out reports completion, rather than
            // passing at once on the earlier flag.
            step = false;

            onFadedIn?.Invoke();

            yield return new WaitForSeconds(duration);

            FadeOutUI.FadeOut(() => step = true);
            yield return new WaitUntil(() => step);

            onFadedOut?.Invoke();
        }
    }
}
