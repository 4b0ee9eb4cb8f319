namespace MELRALIX.Audio
{
    /// <summary>
    /// Enumeration that represents different channels on the game's Audio Mixer.
    /// </summary>
    public enum MixerChannel
    {
        /// <summary>
        /// Global uses 10, outside the 0-2 run, so new channels can take 3 onward.
        /// </summary>
        Global = 10,
        
        Gameplay = 0,
        Music = 1,
        Dialogues = 2,
    }
}
