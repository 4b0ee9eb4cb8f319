namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised on the event bus when the game is paused or resumed.
    /// </summary>
    public readonly struct PauseChangedEvent
    {
        public bool Paused { get; }

        public PauseChangedEvent(bool paused)
        {
            Paused = paused;
        }
    }
}
