/*
 * Polls once a second while enabled and reports the condition when the car with the configured
 * identifier is inside any bounds area and its occupancy matches the flags. OnTriggerEnabled looks
 * up the level manager and starts the loop; OnTriggerDisabled stops it with StopAllCoroutines.
 */
using System.Collections;
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using MELRALIX.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Inside Bounds")]
    public class CarInsideBoundsConditionTrigger : BaseQuestConditionTrigger
    {

        [SerializeField]
        private List<BoundsArea> _bounds = new List<BoundsArea>();
        [SerializeField]
        private CarIdentifier _car;
        [SerializeField]
        private bool _hasToBeEmpty;
        [SerializeField]
        private bool _hasToBeOccupied;

        private ILevelManager _levelManager;

        public override void OnTriggerEnabled()
        {
            GameplayManager.GetManager(out _levelManager);
            StartCoroutine(CheckConditionEnumerator());
        }

        public override void OnTriggerDisabled()
        {
            StopAllCoroutines();
        }

        private IEnumerator CheckConditionEnumerator()
        {
            // One WaitForSeconds is reused for every pass; the first check runs one second after
            // enabling, not at once.
            WaitForSeconds waitCondition = new WaitForSeconds(1.0f);
            while (true)
            {
                yield return waitCondition;
                if (IsConditionValid())
                {
                    OnConditionMeet();
                }
            }
        }

        private bool IsConditionValid()
        {
            if (!_levelManager.TryGetCar(_car, out var car))
            {
                return false;
            }

            if (!car.TryGetModule<ICarDrivingModule>(out var carDriving))
            {
                return false;
            }

            if (!IsInsideBounds(car.transform.position))
            {
                return false;
            }

            // With both flags false this returns false, so the condition is never met; with both
            // true, either occupancy state passes.
            return _hasToBeEmpty && !carDriving.IsPossessed ||
                   _hasToBeOccupied && carDriving.IsPossessed;
        }

        /// <summary>
        /// An empty _bounds list returns false, so no position counts as inside.
        /// </summary>
        private bool IsInsideBounds(Vector3 position)
        {
            foreach (var bounds in _bounds)
            {
                if (bounds.Contains(position))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
