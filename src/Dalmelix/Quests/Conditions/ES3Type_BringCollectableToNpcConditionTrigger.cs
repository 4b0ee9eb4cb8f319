/*
 * Saves BringCollectableToNpcConditionTrigger components using only the inherited IsEnabled and
 * IsConditionMeet properties.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers.SaveManagement;

  [UnityEngine.Scripting.Preserve]
  public class ES3Type_BringCollectableToNpcConditionTrigger : ES3Type_BaseQuestConditionTrigger<BringCollectableToNpcConditionTrigger>
  {
  }
}
