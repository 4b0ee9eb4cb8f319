/*
 * Full-screen countdown started by the static Countdown call, which forwards to the last attached
 * instance and does nothing without one. Each step shows the rounded-up remaining time, plays the
 * clip at that number's index when the list has one, and pops the text in and out over one second.
 * It then subtracts one; the callback runs before the canvas hides.
 */
using DG.Tweening;
using MELRALIX.Audio;
using PolymindGames.UISystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI
{
    public class CountdownUI : PlayerUIBehaviour
    {
        [SerializeField] private List<AudioReference> _audio = new();
        [SerializeField] private Canvas _canvas = null!;
        [SerializeField] private TMPro.TMP_Text _text = null!;

        private static CountdownUI? s_Instance;

        public static void Countdown(float time, UnityAction? onCompleted = null)
        {
            if (s_Instance != null)
                s_Instance.CountdownInternal(time, onCompleted);
        }

        protected override void OnAttachment()
        {
            s_Instance = this;
            _text.transform.localScale = Vector3.zero;
            _canvas.enabled = false;
        }

        private void CountdownInternal(float time, UnityAction? onCompleted = null) =>
            StartCoroutine(CountdownEnumerator(time, onCompleted));

        private IEnumerator CountdownEnumerator(float time, UnityAction? onCompleted)
        {
            _canvas.enabled = true;
            _text.transform.localScale = Vector3.zero;
            // Steps repeat while time stays at or above zero. A start of 3 shows 3, 2, 1, 0, while
            // 2.5 shows 3, 2, 1 and stops at -0.5.
            do
            {
                var countdown = Mathf.CeilToInt(time);
                PlayAudioFor(countdown);
                _text.text = countdown.ToString();
                _text.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBounce);
                yield return new WaitForSeconds(.4f);
                _text.transform.DOScale(0f, .3f).SetEase(Ease.Linear);
                yield return new WaitForSeconds(.6f);

                time--;
            } while (time >= 0);
            
            onCompleted?.Invoke();
            _canvas.enabled = false;
            _text.transform.localScale = Vector3.zero;
        }

        private void PlayAudioFor(int time)
        {
            // Numbers at or past the list's length play no sound.
            if(time >= _audio.Count)
                return;
            
            _audio[time].Play();
        }
    }
}
