/*
 * Saves MultiCarSlotsConditionTrigger components with only the inherited IsEnabled and
 * IsConditionMeet flags, adding no properties.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers;
  using Dalmelix.Managers.SaveManagement;
  using UnityEngine.Events;

  [UnityEngine.Scripting.Preserve]
  public class ES3Type_MultiCarSlotsConditionTrigger : ES3Type_BaseQuestConditionTrigger<MultiCarSlotsConditionTrigger>
  {
  }
}
