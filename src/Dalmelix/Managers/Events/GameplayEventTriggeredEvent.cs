namespace Dalmelix.Managers
{
    /// <summary>
    /// Raised by the gameplay events manager when a gameplay event starts and again when it ends.
    /// </summary>
    public readonly struct GameplayEventTriggeredEvent
    {
        public IGameplayEvent GameplayEvent { get; }
        public bool Started { get; }
        public bool Finished => !Started;

        public GameplayEventTriggeredEvent(IGameplayEvent gameplayEvent, bool started)
        {
            GameplayEvent = gameplayEvent;
            Started = started;
        }
    }
}
