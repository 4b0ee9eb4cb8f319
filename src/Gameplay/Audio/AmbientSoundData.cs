/*
 * Serializable settings for one ambient sound: the audio to play, a range of delays between plays,
 * a range of distances from the player, and a volume from 0 to 1.
 */
using MELRALIX.Audio;
using UnityEngine;

namespace Gameplay.Audio
{
    [System.Serializable]
    public struct AmbientSoundData
    {
        public AudioReference Audio;
        
        [Header("Delay Between Plays")]
        [Range(0.1f, 600)] public float MinDelay;
        [Range(0.1f, 600)] public float MaxDelay;

        [Header("Distance from Player")]
        [Range(0, 100)] public float MinDistance;
        [Range(0.1f, 100)] public float MaxDistance;
        
        [Range(0,1)] public float Volume;
    }
}
