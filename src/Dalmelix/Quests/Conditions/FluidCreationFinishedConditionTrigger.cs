/*
 * Meets the condition when the assigned fluid creating station raises CreationFinished, listening
 * only while the trigger is enabled.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Interactables;
  using UnityEngine;
  using UnityEngine.Events;

  [AddComponentMenu("Quest Conditions/Fluid Creation Finished")]
  public class FluidCreationFinishedConditionTrigger : BaseQuestConditionTrigger
  {
    [SerializeField]
    private FluidCreatingStation _fluidCreatingStation;

    public override void OnTriggerEnabled()
    {
      // There is no null check, so _fluidCreatingStation must be assigned in the inspector before
      // the trigger is enabled.
      _fluidCreatingStation.CreationFinished += OnCreationFinished;
    }

    public override void OnTriggerDisabled()
    {
      _fluidCreatingStation.CreationFinished -= OnCreationFinished;
    }

    private void OnCreationFinished()
    {
      OnConditionMeet();
    }
  }
}
