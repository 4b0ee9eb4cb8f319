using System.Collections.Generic;
using UnityEngine;

namespace MELRALIX.Audio
{
    /// <summary>
    /// The game's audio service: volumes per mixer channel (0..1) and stopping every sound.
    /// </summary>
    public class AudioController : MonoBehaviour
    {
        private readonly Dictionary<MixerChannel, float> _volumes = new Dictionary<MixerChannel, float>();

        public void SetVolume(MixerChannel channel, float volume)
        {
            _volumes[channel] = Mathf.Clamp01(volume);
        }

        /// <summary>
        /// A channel never set plays at full volume.
        /// </summary>
        public float GetVolume(MixerChannel channel)
        {
            return _volumes.TryGetValue(channel, out float volume) ? volume : 1f;
        }

        public void Play(AudioReference audio)
        {
            if (audio != null && audio.IsValid)
                audio.Play();
        }

        public void StopAllAudioSources()
        {
            foreach (AudioSource source in FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                source.Stop();
            }
        }
    }
}
