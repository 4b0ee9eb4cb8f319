/*
 * Inspector-serialized radio settings: the normal and streamer-mode playlists, plus the step and
 * floor that Radio uses for volume input.
 */
using System;
using MELRALIX.ScenesManagment;
using UnityEngine;

namespace Dalmelix.Interactables
{
    [Serializable]
    public class RadioConfig
    {
        [SerializeField] private AudioClipsList _defaultSongs;
        [SerializeField] private AudioClipsList _streamerModeSongs;
        
        [SerializeField] private float _volumeDelta = 0.05f;
        /// <summary>
        /// Applies only to input steps; MusicPlayerBehaviour itself accepts volumes down to 0.
        /// </summary>
        [SerializeField] private float _minimalVolume = 0.25f;

        public AudioClipsList DefaultSongs => _defaultSongs;
        public AudioClipsList StreamerModeSongs => _streamerModeSongs;
        
        public float VolumeDelta => _volumeDelta;
        public float MinimalVolume => _minimalVolume;
    }
}
