/*
 * Reuses the generic coverable-paintable condition trigger for WashableDoors, adding no behaviour
 * of its own.
 */
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Wash Doors Progress")]
    public class WashableDoorsClearedConditionTrigger : CoverablePaintableChangedConditionTrigger<Interactables.WashableDoors>
    {
        
    }
}
