/*
 * Editor-created asset holding one zone's looping background sound, fade time and random ambient
 * sounds.
 */
using System.Collections.Generic;
using MELRALIX.Audio;
using UnityEngine;

namespace Gameplay.Audio
{
    [CreateAssetMenu(fileName = "NewSoundZoneProfile", menuName = "Audio/Sound Zone Profile")]
    public class SoundZoneProfile : ScriptableObject
    {
        /// <summary>
        /// When zones overlap, ZoneSoundManager plays the profile with the highest Priority.
        /// </summary>
        public int Priority;
        
        [Header("Background Sound")]
        public AudioReference BackgroundSound;

        [Space(10)] 
        [Range(0.5f, 5.0f)] public float FadeDuration = 2.0f;
        
        [Header("Random Ambient Sounds")]
        public List<AmbientSoundData> RandomSounds = new List<AmbientSoundData>();
    }
}
