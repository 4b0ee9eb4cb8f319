/*
 * Data asset describing one readable note: its localized text, the prefab that shows it, its
 * audio, and how it appears and reveals.
 */
using MELRALIX.Audio;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "Gameplay/Data/Create Readable Config")]
    public class ReadableConfig : ScriptableObject
    {
        public LocalizedString Message;
        public ReadableContentUI ViewPrefab;
        public AudioReference Audio;

        public bool PlayApearAnimation;
        /// <summary>
        /// Reveal time when ShowLetterByLetter is on. A negative value means the audio's duration
        /// is used instead, when the audio is valid.
        /// </summary>
        public float Duration;
        public bool ShowLetterByLetter;
    }
}
