/*
 * Serializable data for one line of dialogue: who says it, whether it comes over the cellphone,
 * its localized text, its audio and an optional custom pause after it.
 */
using System;
using Dalmelix.Jobs;
using MELRALIX.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Localization;

namespace Dalmelix.Quests.Speeches
{
    [Serializable]
    public class Speech
    {
        [SerializeField] private NPCData _author;
        /// <summary>
        /// Cellphone speeches play unpositioned audio and are not tied to an NPC's talking or
        /// gesticulation.
        /// </summary>
        [SerializeField] private bool _isCellphoneSpeech;
        [SerializeField] private LocalizedString _message;
        [SerializeField] private AudioReference _audio;

        [SerializeField] private bool _overrideAfterDisplayDuration = false;
        [SerializeField] private Vector2 _afterDisplayDuration = new Vector2(1f, 1f);

        public string Message => _message.GetLocalizedString();
        public AudioReference Audio => _audio;
        public NPCData Author => _author;
        public bool IsCellphoneSpeech => _isCellphoneSpeech;
        /// <summary>
        /// Returns 0 unless the override flag is set; otherwise draws from _afterDisplayDuration,
        /// which defaults to (1, 1).
        /// </summary>
        public float AfterDisplayDuration
        {
            get
            {
                if(!OverrideAfterDisplayDuration)
                {
                    return 0f;
                }

                return _afterDisplayDuration.RandomInRange();
            }
        }

        public bool OverrideAfterDisplayDuration => _overrideAfterDisplayDuration;

        public Speech() { }

        public Speech(NPCData author, LocalizedString message, AudioReference audio)
        {
            _author = author;
            _message = message;
            _audio = audio;
        }
    }
}
