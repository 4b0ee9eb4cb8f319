/*
 * Saves InteractableSignPaintedConditionTrigger components using only the inherited IsEnabled and
 * IsConditionMeet flags.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers.SaveManagement;

  [UnityEngine.Scripting.Preserve]
  public class ES3Type_InteractableSignPaintedConditionTrigger : ES3Type_BaseQuestConditionTrigger<InteractableSignPaintedConditionTrigger>
  {
  }
}
