/*
 * Receives a StageProgress by ref, so changes reach the caller's variable.
 */
using PolymindGames.InventorySystem;

namespace Dalmelix.Quests
{
    public interface IQuestStageProgressTracker
    {
        void UpdateStageProgress(ref StageProgress progress);
    }
}
