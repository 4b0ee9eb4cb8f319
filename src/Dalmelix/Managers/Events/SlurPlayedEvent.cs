using UnityEngine;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when the player character swears.
    /// </summary>
    public readonly struct SlurPlayedEvent
    {
        public AudioClip Clip { get; }

        public SlurPlayedEvent(AudioClip clip)
        {
            Clip = clip;
        }
    }
}
