/*
 * Shows and hides a full-screen backdrop by fading a CanvasGroup. Static calls go to the instance
 * registered in OnAttachment and do nothing before then. Fading in enables the canvas first and
 * then tweens alpha to 1. Fading out tweens alpha to 0 and disables the canvas only when that
 * tween finishes.
 */
using DG.Tweening;
using PolymindGames;
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
    public class BackgroundFadeUI : PlayerUIBehaviour
    {
        private static BackgroundFadeUI _instance;

        [SerializeField] private Canvas _canvas;
        [SerializeField] private CanvasGroup _canvasGroup;

        public static void FadeIn(float duration)
        {
            if (_instance == null)
            {
                return;
            }

            _instance.FadeIn_Internal(duration);
        }
        public static void FadeOut(float duration)
        {
            if (_instance == null)
            {
                return;
            }

            _instance.FadeOut_Internal(duration);
        }

        protected override void OnAttachment()
        {
            _instance = this;

            _canvas.enabled = false;
            _canvasGroup.alpha = 0;
        }

        private void FadeIn_Internal(float duration)
        {
            // Kills any running fade on the group so that an unfinished fade-out's OnComplete
            // cannot disable the canvas after this fade-in starts.
            _canvasGroup.DOKill();
            _canvas.enabled = true;
            _canvasGroup.DOFade(1, duration);
        }
        private void FadeOut_Internal(float duration)
        {
            // The canvas stays enabled while alpha drops, so the fade stays visible until it
            // finishes.
            _canvasGroup.DOFade(0, duration).OnComplete(() => _canvas.enabled = false);
        }
    }
}
