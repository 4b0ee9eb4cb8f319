/*
 * Drives a full-screen overlay image whose alpha DOTween fades between clear and opaque, and
 * exposes static calls that reach the one attached instance. Attachment hides the canvas and
 * zeroes the alpha. Fading in enables the canvas first, and fading out disables it after the tween
 * completes. Each fade kills any running tween on the image, so a new call starts from the current
 * alpha.
 */
using System;
using DG.Tweening;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.Player
{
    public class FadeOutUI : PlayerUIBehaviour
    {
        private static FadeOutUI s_Instance;

        [SerializeField]
        private Canvas m_Canvas;

        [SerializeField]
        private float m_FadeDuration;

        [SerializeField]
        private Image m_Image;

        protected override void OnAttachment()
        {
            m_Canvas.enabled = false;
            m_Image.SetAlpha(0f);

            // The most recently attached instance receives the static calls.
            s_Instance = this;
        }

        protected override void OnDetachment()
        {
            // Clears the reference only if no other instance has replaced it since.
            if (s_Instance == this)
                s_Instance = null;

            m_Image?.DOKill();
        }

        public void FadeInBackground(float duration, System.Action onCompleted)
        {
            m_Image?.DOKill();

            m_Canvas.enabled = true;
            // This is a speed-based tween at 1/duration alpha per second, so a full 0 to 1 fade
            // takes duration seconds; a duration of 0.5 gives a speed of 2.
            m_Image.DOFade(1f, 1f / duration)
                .SetSpeedBased()
                .OnComplete(() => onCompleted?.Invoke());
        }

        public void FadeOutBackground(float duration, System.Action onCompleted)
        {
            m_Image?.DOKill();

            m_Image.DOFade(0f, 1f / duration)
                .SetSpeedBased()
                .OnComplete(
                    () =>
                    {
                        onCompleted?.Invoke();
                        // The canvas is disabled only after the callback, once the image is fully
                        // clear.
                        m_Canvas.enabled = false;
                    });
        }

        public void FadeInBackground(System.Action onCompleted)
        {
            FadeInBackground(m_FadeDuration, onCompleted);
        }

        public void FadeOutBackground(System.Action onCompleted)
        {
            FadeOutBackground(m_FadeDuration, onCompleted);
        }

        public static void FadeIn(Action onCompleted = null)
        {
            // With no instance attached the call does nothing, and onCompleted is never invoked.
            if (s_Instance == null) return;
            s_Instance.FadeInBackground(onCompleted);
        }

        public static void FadeOut(Action onCompleted = null)
        {
            if (s_Instance == null) return;
            s_Instance.FadeOutBackground(onCompleted);
        }

        public static void FadeIn(float duration, Action onCompleted = null)
        {
            if (s_Instance == null) return;
            s_Instance.FadeInBackground(duration, onCompleted);
        }

        public static void FadeOut(float duration, Action onCompleted = null)
        {
            if (s_Instance == null) return;
            s_Instance.FadeOutBackground(duration, onCompleted);
        }
    }
}
