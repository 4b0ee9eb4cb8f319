/*
 * Hooks nothing on enable or disable, so completion has to come from calls made elsewhere.
 */
namespace Dalmelix.Quests.Conditions
{
  using UnityEngine;

  [AddComponentMenu("Quest Conditions/Designer Trigger (Call on your own)")]
  public class DesignerQuestConditionTrigger : BaseQuestConditionTrigger
  {
    public override void OnTriggerDisabled()
    {
    }

    public override void OnTriggerEnabled()
    {
    }
  }
}
