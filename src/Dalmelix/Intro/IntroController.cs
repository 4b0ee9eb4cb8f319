/*
 * Runs the game's opening. It loads the game room scene behind a loading bar, then plays a video
 * with timed captions, an audio and black-overlay sequence, and a hold-to-skip input. The object
 * survives the scene load and destroys itself when the sequence ends or is skipped. The
 * _introCompleted flag, handed to the scene loader through IsIntroCompleted, is set either near
 * the end of IntroEnumerator or by SkipIntro. Skipping is refused once the noise stage starts,
 * because _blockIntroSkipping is set then and never cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MELRALIX;
using MELRALIX.ScenesManagment;
using PolymindGames;
using PolymindGames.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Dalmelix.Intro
{
    /// <summary>
    /// One caption: the label, its start time in the caption sequence, and how long it stays before
    /// fading out.
    /// </summary>
    [Serializable]
    internal class TextInstance
    {
        public TMP_Text Label;
        public float FadeInTime;
        public float Duration;
    }

    public class IntroController : MonoBehaviour
    {
        [SerializeField] private List<TextInstance> _texts = new();

        [SerializeField] private float _fadingDuration = 0.4f;
        [SerializeField] private float _fadeOutDelay = 1;
        [SerializeField] private float _honkingDelay = 2;
        [SerializeField] private float _honkingDuration = 2;

        [SerializeField] VideoPlayer _videoPlayer;
        [SerializeField] private RawImage _videoImage;
        [SerializeField] private InputActionReference _skipButton;
        [SerializeField] private Image _fadeOut;

        [SerializeField] private AudioSource _noiseAudio;
        [SerializeField] private AudioSource _honkingAudio;
        [SerializeField] private float _noiseDelay;
        [SerializeField] private float _noiseVolume = 0.75f;
        [SerializeField] private float _honkingVolume = 0.75f;

        [Header("Loading")]
        [SerializeField] private CanvasGroup _loadingCanvas;
        [SerializeField] private SlicedFilledImage _loadingProgress;

        [Header("Skip")]
        [SerializeField] private float _pressDuration = 0.75f;
        [SerializeField] private TMP_Text _skipText;
        [SerializeField] private Image _fillImage;
        [SerializeField] private LocalizedString _skipLocalization;

        /// <summary>
        /// Set when the noise stage begins; from then on SkipIntro returns without doing anything.
        /// </summary>
        private bool _blockIntroSkipping;
        private bool _introCompleted;
        private Coroutine _skipCoroutine;
        private Sequence _introSequence;

        private void Awake()
        {
            foreach (var text in _texts)
            {
                // Captions start invisible, and ShowText fades them in later.
                text.Label.color = text.Label.color.WithAlpha(0);
            }

            _fadeOut.enabled = false;
            _fillImage.fillAmount = 0;
            _fillImage.SetAlpha(0);

            UpdateLoadingProgress(0);

            // The skip prompt is formatted with the display string of the action's first binding.
            _skipText.text = _skipLocalization.GetLocalizedString(_skipButton.action.bindings[0].ToDisplayString());

            // Keeps the controller alive across the scene load it triggers in Start.
            DontDestroyOnLoad(gameObject);
        }

        private IEnumerator Start()
        {
            // Waits for any load already in progress before starting its own.
            while (Game.Instance.SceneLoader.IsLoading)
            {
                yield return null;
            }

            _loadingCanvas.gameObject.SetActive(true);
            _loadingCanvas.alpha = 1;

            // PlayIntro is handed over to run after the load, and IsIntroCompleted is passed to
            // the loader as a further callback.
            Game.Instance.SceneLoader.LoadScene(Game.Instance.Database.Scenes.GameRoom,
                true,
                true,
                true,
                UpdateLoadingProgress,
                () => PlayIntro(),
                IsIntroCompleted);
        }

        private void OnDisable()
        {
            _skipButton.TryDisable();
            _skipButton.UnregisterStarted(OnSkipPressed);
            _skipButton.UnregisterCanceled(OnSkipReleased);
        }

        private void UpdateLoadingProgress(float progress)
        {
            _loadingProgress.fillAmount = progress;
        }

        private IEnumerator IntroEnumerator()
        {
            // Timeline counted from video start. After _noiseDelay the noise fades in. After a
            // further _fadeOutDelay the overlay goes black. After a further _honkingDelay the
            // video is hidden and the honk replaces the noise.
            yield return new WaitForSeconds(_noiseDelay);
            
            _blockIntroSkipping = true;
            
            _noiseAudio.volume = 0;
            _noiseAudio.DOFade(_noiseVolume, 0.5f);
            _noiseAudio.Play();

            yield return new WaitForSeconds(_fadeOutDelay);
            
            _fadeOut.enabled = true;
            _fadeOut.color = _fadeOut.color.WithAlpha(0);
            _fadeOut.DOFade(1, 0.75f);

            yield return new WaitForSeconds(_honkingDelay);
            
            _videoPlayer.gameObject.SetActive(false);
            _videoImage.gameObject.SetActive(false);

            _honkingAudio.volume = 0;
            _honkingAudio.DOFade(_honkingVolume, 0.5f);
            _honkingAudio.Play();

            _noiseAudio.DOFade(0, 0.4f);
            
            // With the default honking duration of 2, the intro counts as completed 1.25 s after
            // the honk starts. The overlay then fades out over 1 s, and the object is destroyed
            // 1.35 s after completion.
            yield return new WaitForSeconds(_honkingDuration - 0.75f);

            _introCompleted = true;
            
            yield return new WaitForSeconds(0.1f);

            _fadeOut.DOFade(0, 1);
            
            yield return new WaitForSeconds(0.75f + 0.5f);

            _honkingAudio.Stop();
            
            Destroy(gameObject);
        }

        private bool IsIntroCompleted()
        {
            return _introCompleted;
        }

        #region INTRO CHECKPOINTS
        public void PlayIntro()
        {
            StartCoroutine(IntroPlayingEnumerator());
        }

        private IEnumerator IntroPlayingEnumerator()
        {
            // Half a second after the load, the video is prepared and polled until ready, and only
            // then is the loading screen hidden.
            yield return new WaitForSeconds(0.5f);

            _videoPlayer.Prepare();

            while (!_videoPlayer.isPrepared)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.25f);

            _loadingCanvas.alpha = 0;
            _loadingCanvas.gameObject.SetActive(false);

            _introSequence = DOTween.Sequence();

            foreach (var text in _texts)
            {
                // Each caption is scheduled at its FadeInTime on a DOTween sequence.
                _introSequence.InsertCallback(text.FadeInTime, () => ShowText(text.Label, text.Duration));
            }

            // The sequence is held paused and only restarted right after the video starts, so
            // caption times count from video start.
            _introSequence.Pause();

            _videoPlayer.Play();
            _introSequence.Restart();
            _introSequence.Play();

            // Skip input is only registered once playback begins; OnDisable unregisters it.
            _skipButton.RegisterStarted(OnSkipPressed);
            _skipButton.RegisterCanceled(OnSkipReleased);
            _skipButton.Enable();

            StartCoroutine(IntroEnumerator());
        }

        private void OnSkipPressed(InputAction.CallbackContext context)
        {
            _fillImage.DOKill();
            _fillImage.DOFade(1, 0.2f);
            _fillImage.fillAmount = 0;

            // Only one hold coroutine is started; another press while it exists just resets the
            // fill visuals.
            _skipCoroutine ??= StartCoroutine(SkipEnumerator());
        }

        private void OnSkipReleased(InputAction.CallbackContext obj)
        {
            // Releasing before the hold time ends cancels the skip and fades the fill image out.
            this.TryStopCoroutine(ref _skipCoroutine);
            _fillImage.DOKill();
            _fillImage.DOFade(0, 0.2f);
        }

        private IEnumerator SkipEnumerator()
        {
            var duration = 0f;

            // The fill tracks hold time. With the default 0.75 s, holding for 0.375 s shows half
            // fill, and the skip fires once the total reaches 0.75 s.
            while (duration < _pressDuration)
            {
                duration += Time.deltaTime;
                _fillImage.fillAmount = Mathf.Clamp01(duration / _pressDuration);

                yield return null;
            }

            SkipIntro();
        }

        private void ShowText(TMP_Text text, float duration)
        {
            text.DOFade(1, _fadingDuration);
            // The fade-out is handed to InvokeAction with the caption's Duration.
            this.InvokeAction(duration, () => text.DOFade(0, _fadingDuration), false);
        }

        private void SkipIntro()
        {
            if(_blockIntroSkipping)
            {
                return;
            }

            Debug.LogWarning("Skipping Intro!");

            // Captions, audio fades, overlay and fill tweens are killed and the completion flag is
            // raised. All coroutines, including the hold, are then stopped and the object is
            // destroyed shortly after.
            _introSequence?.Kill();
            _introSequence = null;

            _noiseAudio.DOKill();
            _honkingAudio.DOKill();
            _fadeOut.DOKill();
            _fillImage.DOKill();

            _introCompleted = true;

            StopAllCoroutines();

            Destroy(gameObject, 0.1f);
        }
        #endregion
    }
}
