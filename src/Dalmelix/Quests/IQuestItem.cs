/*
 * Marks or unmarks something as a quest item through a bool.
 */
namespace Dalmelix.Quests
{
    public interface IQuestItem
    {
        void MarkAsQuestItem(bool state);
    }
}
