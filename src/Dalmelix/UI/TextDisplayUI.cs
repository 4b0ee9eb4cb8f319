/*
 * Fades a single localized message in on a static instance's canvas, holds it, and fades it out,
 * then calls the caller's callback when the cycle ends. Show is a no-op until OnAttachment has
 * run.
 */
using DG.Tweening;
using PolymindGames.UISystem;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    public class TextDisplayUI : PlayerUIBehaviour
    {
        [SerializeField] private Canvas _canvas;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TMP_Text _text;

        private static TextDisplayUI _instance;
        private UnityAction _onCompleted;

        protected override void OnAttachment()
        {
            _instance = this;

            _canvas.enabled = false;
            _canvasGroup.alpha = 0;
        }

        public static void Show(float fadeDuration, float visibleDuration, LocalizedString message, UnityAction onCompleted)
        {
            if (_instance == null)
                return;

            _instance.Show_Internal(fadeDuration, visibleDuration, message, onCompleted);
        }

        private void Show_Internal(float fadeDuration, float duration, LocalizedString message, UnityAction onCompleted)
        {
            // A cycle cut short by a new message still reports its completion, after the new one
            // has started.
            _canvasGroup.DOKill();
            // Saved before being replaced, so it can be called at the end, once the new fade has
            // been set up.
            UnityAction interrupted = _onCompleted;
            _onCompleted = onCompleted;
            _canvas.enabled = true;
            _text.text = message.GetLocalizedString();

            // Timeline: fade in over fadeDuration, wait for duration, fade out over fadeDuration;
            // with 0.5 and 2, the callback fires about 3 seconds after Show.
            _canvasGroup.DOFade(1, fadeDuration).OnComplete(() =>
            {
                _canvasGroup.DOFade(0, fadeDuration).SetDelay(duration).OnComplete(() =>
                {
                    // Reached only by a full cycle; a DOKill from a newer Show stops this chain
                    // before it gets here.
                    _canvas.enabled = false;
                    // Cleared so that a later Show does not call this callback a second time as
                    // the interrupted one.
                    _onCompleted = null;
                    onCompleted?.Invoke();
                });
            });

            interrupted?.Invoke();
        }
    }
}
