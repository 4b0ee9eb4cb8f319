/*
 * Completes the condition when any one of the listed grabbables is grabbed, and marks them all as
 * quest items while the trigger is enabled. Disabling unsubscribes from each grabbable that still
 * exists and clears the marks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Grabbable Grabbed")]
    public class GrabbableGrabedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField]
        private List<Grabbable> m_Grabbables = new List<Grabbable>();
        
        public override void OnTriggerEnabled()
        {
            foreach (var grabbable in m_Grabbables)
            {
                grabbable.OnGrabbed += OnGrabbed; 
            }
            
            MarkAsQuestItem(m_Grabbables);
        }

        public override void OnTriggerDisabled()
        {
            foreach (var grabbable in m_Grabbables)
            {
                // Skips entries whose objects have been destroyed since the trigger was enabled.
                if (grabbable != null)
                    grabbable.OnGrabbed -= OnGrabbed; 
            }
            
            ClearMarkedItems();
        }

        private void OnGrabbed()
        {
            OnConditionMeet();
        }
    }
}
