/*
 * Repeats a cow sound at random intervals while enabled; disabling ends the loop through
 * StopAllCoroutines and enabling starts it again.
 */
using System.Collections;
using UnityEngine;
using MELRALIX.Audio;

namespace Dalmelix.Audio
{
    public class CowAudio : MonoBehaviour
    {
        [SerializeField] private AudioReference _cowAudio;
        [SerializeField] private Vector2 _audioDelay;
  
        private void OnEnable()
        {
            StartCoroutine(AudioEnumerator());
        }
        
        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator AudioEnumerator()
        {
            while (true)
            {
                yield return new WaitForSeconds(_audioDelay.RandomInRange());
                var player = _cowAudio.Play(transform.position);

                // Waiting for the clip to finish stops sounds from overlapping, so the next delay
                // counts from the end of the sound; a null player skips straight to the next
                // delay.
                if (player != null)
                    yield return new WaitWhile(() => player.IsPlaying);
            }
        }
    }
}
