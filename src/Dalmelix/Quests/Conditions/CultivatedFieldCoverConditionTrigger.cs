/*
 * Closes the generic cover condition over CultivatedField so it can be added as a component.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
  [AddComponentMenu("Quest Conditions/Cultivating Field Progress")]
  public class CultivatedFieldCoverConditionTrigger : CoverablePaintableChangedConditionTrigger<CultivatedField>
  {
  }
}
