/*
 * When a quest mark activates, points the quest mark indicator at the car slot named by
 * `_slotIdentifier`. If the slot holds a part, the part's transform is the target; if the slot is
 * empty, the slot's own transform is.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests
{
    [AddComponentMenu("Quest Marks/Car Part Quest Mark Target Source")]
    public class CarPartQuestMarkTargetSource : CarQuestMarkTargetSource
    {
        [SerializeField]
        private CarSlotIdentifier _slotIdentifier;
        
        protected override void OnQuestMarkDisabled()
        {
        }

        protected override void OnCarSetup()
        {
            if (Car.GetModule<ICarStructureModule>().TryGetSlot(_slotIdentifier, out var slot))
            {
                // The choice is made once per activation, so a part fitted or removed later does
                // not move the mark until the next activation.
                if (slot.IsOccupied)
                {
                    QuestMarkIndicator.SetTarget(slot.CarPart.transform);
                }
                else
                {
                    QuestMarkIndicator.SetTarget(slot.transform);
                }
            }
        }
    }
}
