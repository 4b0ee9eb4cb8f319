/*
 * Plays sounds for a fluid container tool by reacting to the tool's events: a pickup sound on
 * grab, a looping pouring sound while the tool is in use and snapped, and a delayed pour-out
 * sound. Starting use launches a coroutine that polls the IToolSnapper every frame and starts or
 * stops the pouring clip as snapping changes; finishing use or dropping the tool stops it.
 * Pour-out audio begins 0.25 seconds after its start event and ends on its stop event. Each active
 * clip is kept in a field so any handler, or OnDisable, can stop it.
 */
using System.Collections;
using UnityEngine;
using Dalmelix.Interactables;
using MELRALIX.Audio;

namespace Dalmelix.Audio
{ 
    public class FluidContainerAudio : MonoBehaviour
    {
        [SerializeField] private AudioReference _pickupAudio;
        [SerializeField] private AudioReference _pouringAudio;
        [SerializeField] private AudioReference _pourOutAudio;
        
        private FluidContainerTool _tool;
        private IToolSnapper _snapper;

        private Coroutine _hitAudioEnumerator;
        private Coroutine _pouringOutAudioEnumerator;
        
        private AudioPlayer _pouringAudioPlayer;
        private AudioPlayer _pouringOutAudioPlayer;

        private void Awake()
        {
            _tool = GetComponent<FluidContainerTool>();
            _snapper = GetComponent<IToolSnapper>();
        }

        private void OnEnable()
        {
            _tool.StartHolding += OnGrab;
            _tool.StopHolding += OnDrop;
            _tool.UsingStart += OnToolStartUsing;
            _tool.UsingFinished += OnToolUsingFinished;
            _tool.OnStartPouringOut += OnStartPouringOut;
            _tool.OnStopPouringOut += OnStopPouringOut;
        }

        private void OnDisable()
        {
            _tool.StartHolding -= OnGrab;
            _tool.StopHolding -= OnDrop;
            _tool.UsingStart -= OnToolStartUsing;
            _tool.UsingFinished -= OnToolUsingFinished;
            _tool.OnStartPouringOut -= OnStartPouringOut;
            _tool.OnStopPouringOut -= OnStopPouringOut;
            
            this.TryStopCoroutine(ref _pouringOutAudioEnumerator);

            if (_pouringAudioPlayer != null)
                _pouringAudioPlayer.Stop();

            if (_pouringOutAudioPlayer != null)
                _pouringOutAudioPlayer.Stop();
            
            _pouringAudioPlayer = null;
            _pouringOutAudioPlayer = null;
        }

        private void OnToolStartUsing()
        {
            // Starting use again first stops any earlier polling coroutine and its clip, so only
            // one poll loop and one pouring clip exist at a time.
            this.TryStopCoroutine(ref _hitAudioEnumerator);

            if (_pouringAudioPlayer != null)
                _pouringAudioPlayer.Stop();
            
            _pouringAudioPlayer = null;
            _hitAudioEnumerator ??= StartCoroutine(HittingAudioEnumerator());
        }

        private void OnToolUsingFinished()
        {
            this.TryStopCoroutine(ref _hitAudioEnumerator);
            
            if (_pouringAudioPlayer != null)
                _pouringAudioPlayer.Stop();
            
            _pouringAudioPlayer = null;
        }

        private void OnGrab()
        {
            _pickupAudio.Play();
        }

        private void OnDrop()
        {
            this.TryStopCoroutine(ref _hitAudioEnumerator);

            if (_pouringAudioPlayer != null)
            {
                _pouringAudioPlayer.Stop();
                _pouringAudioPlayer = null;
            }
        }

        private void OnStartPouringOut()
        {
            // A clip already playing means pour-out is in progress, so another start event is
            // ignored; a start during the 0.25 s wait instead restarts the wait.
            if (_pouringOutAudioPlayer != null) return;
            
            this.TryStopCoroutine(ref _pouringOutAudioEnumerator);
            _pouringOutAudioEnumerator = StartCoroutine(DelayPouringOutAudio());
        }

        private void OnStopPouringOut()
        {
            if (_pouringOutAudioPlayer != null)
            { 
                _pouringOutAudioPlayer.Stop();
            }
            
            _pouringOutAudioPlayer = null;
            
            // Cancelling the pending delay stops a clip from starting after a stop event that
            // arrives within 0.25 s.
            this.TryStopCoroutine(ref _pouringOutAudioEnumerator);
        }

        private IEnumerator DelayPouringOutAudio()
        {
            yield return new WaitForSeconds(0.25f);
            _pouringOutAudioPlayer =  _pourOutAudio.Play(transform, true);
        }
        
        private IEnumerator HittingAudioEnumerator()
        {
            // Cleared so that the first snapped frame starts a new clip.
            _pouringAudioPlayer = null;

            while (true)
            {
                // The two checks change state only when snapping changes: start a clip when
                // snapped and none is playing, stop it when unsnapped and one is.
                if (_snapper.IsSnapped && _pouringAudioPlayer == null)
                {
                    _pouringAudioPlayer = _pouringAudio.Play(transform, true);
                }
                else if (!_snapper.IsSnapped && _pouringAudioPlayer != null)
                {
                    _pouringAudioPlayer.Stop();
                    _pouringAudioPlayer = null;
                } 
                
                yield return null;
            }
        }
    }
}
