/*
 * When a quest mark activates and its car has been resolved, points the quest mark indicator at
 * the pouring point of the car fluid named by `_fluidIdentifier`, looked up through the car's
 * structure module.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests
{
    [AddComponentMenu("Quest Marks/Car Cap Quest Mark Target Source")]
    public class CarCapQuestMarkTargetSource : CarQuestMarkTargetSource
    {
        [SerializeField]
        private CarFluidIdentifier _fluidIdentifier;
        protected override void OnQuestMarkDisabled()
        {
        }

        protected override void OnCarSetup()
        {
            // If the car has no fluid with this identifier, the indicator's target is left as it
            // was.
            if (Car.GetModule<ICarStructureModule>().TryGetFluid(_fluidIdentifier, out var fluidContainer))
            {
                QuestMarkIndicator.SetTarget(fluidContainer.PouringPoint);
            }
        }
    }
}
