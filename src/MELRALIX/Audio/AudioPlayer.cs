/*
 * Plays one clip on this object's AudioSource and then ends itself. Play sets up the source and
 * resets the counters, Update counts play time for non-looping clips and calls Stop at the clip's
 * length, and Stop destroys the object. FadeOut ramps the volume down to zero and then stops.
 */
using System.Collections;
using UnityEngine;

namespace MELRALIX.Audio
{
    /// <summary>
    /// One playing sound on its own object: counts its play time (pausable), ends by itself when a
    /// one-shot clip is over and destroys its object when stopped.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioPlayer : MonoBehaviour
    {
        private AudioSource _source;
        private Coroutine _fadeCoroutine;
        private float _elapsed;
        private bool _isPaused;
        private bool _isStopped;

        /// <summary>
        /// With no clip this is 0, so a non-looping player stops on its first unpaused frame.
        /// </summary>
        public float Duration => _source != null && _source.clip != null ? _source.clip.length : 0f;
        public bool IsPlaying => !_isStopped && !_isPaused;
        public float CutoffFrequency { get; private set; } = 22000f;

        private AudioSource Source
        {
            get
            {
                if (_source == null)
                {
                    _source = GetComponent<AudioSource>();
                    if (_source == null)
                        _source = gameObject.AddComponent<AudioSource>();
                }

                return _source;
            }
        }

        public void Play(AudioClip clip, float volume, float pitch, bool loop, float spatialBlend)
        {
            var source = Source;
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.loop = loop;
            source.spatialBlend = spatialBlend;
            source.Play();

            _elapsed = 0f;
            _isPaused = false;
            _isStopped = false;
        }

        private void Update()
        {
            // Looping players never end by themselves; only Stop or FadeOut ends them.
            if (_isStopped || _isPaused || Source.loop)
                return;

            // Time runs at the pitch's speed: a 2 s clip at pitch 2 reaches 2 s of elapsed time
            // after 1 s. Abs keeps a negative pitch counting forward, and scaled delta time
            // freezes the count when the time scale is 0.
            _elapsed += Time.deltaTime * Mathf.Abs(Source.pitch);
            if (_elapsed >= Duration)
                Stop();
        }

        public void SetVolume(float volume) => Source.volume = volume;
        public void SetPitch(float pitch) => Source.pitch = pitch;
        public void SetCutoffFrequency(float frequency) => CutoffFrequency = frequency;

        public void Pause()
        {
            if (_isStopped) return;

            _isPaused = true;
            Source.Pause();
        }

        public void UnPause()
        {
            if (_isStopped) return;

            _isPaused = false;
            Source.UnPause();
        }

        public void FadeOut(float duration)
        {
            // A second FadeOut during a fade is ignored, so the first duration stands.
            if (_isStopped || _fadeCoroutine != null)
                return;

            _fadeCoroutine = StartCoroutine(FadeOutRoutine(duration));
        }

        public void Stop()
        {
            // Calls after the first do nothing, so the object is destroyed only once.
            if (_isStopped)
                return;

            _isStopped = true;
            Source.Stop();
            Destroy(gameObject);
        }

        private IEnumerator FadeOutRoutine(float duration)
        {
            float startVolume = Source.volume;
            float time = 0f;

            // Unscaled time keeps fades going while the game's time scale is 0. Starting at 0.8
            // over 2 s, the volume is 0.4 after 1 s. A duration of 0 or less skips the loop and
            // stops at once.
            while (time < duration)
            {
                time += Time.unscaledDeltaTime;
                Source.volume = Mathf.Lerp(startVolume, 0f, time / duration);
                yield return null;
            }

            _fadeCoroutine = null;
            Stop();
        }
    }
}
