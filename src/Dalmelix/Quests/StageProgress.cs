/*
 * Completed-out-of-total count for a stage. It is valid only when Total is positive, and Default
 * is 0 of 0.
 */
namespace Dalmelix.Quests
{
    public struct StageProgress
    {
        public bool IsValid => this.Total > 0;
        public int Completed;
        public int Total;

        public static StageProgress Default;
    }
}
