/*
 * Resolves which Car a car-related quest condition watches and hands it to the subclass once the
 * trigger is enabled. OnTriggerEnabled runs SetupCar and calls OnCarSetup on success; subclasses
 * then hook into that car's modules and read it through the Car property.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    public abstract class BaseCarConditionTrigger : BaseQuestConditionTrigger
    {
        /// <summary>
        /// When left unassigned, the car of the active garaged job is used instead of a scene
        /// search.
        /// </summary>
        [SerializeField] private CarIdentifier m_CarIdentifier;
        private Car m_Car;

        public Car Car { get => m_Car; set => m_Car = value; }

        public override void OnTriggerEnabled()
        {
            if(SetupCar(m_CarIdentifier, out m_Car))
            {
                OnCarSetup();
            }
            else
            {
                // With no car to watch, the condition is marked met at once instead of staying
                // unmet.
                Debug.LogWarning($"Car not found on scene, betted complete condition than live it like that: {gameObject.name}");
                OnConditionMeet();
            }
        }

        protected bool SetupCar(CarIdentifier m_TargetCar, out Car car)
        {
            if (m_TargetCar == null)
            {
                IJobsManager jobsManager = GameplayManager.GetManager<IJobsManager>();
                if (jobsManager != null && jobsManager.IsGaragedJobActive)
                {
                    var gJob = jobsManager.GetGaragedJob();
                    car = gJob.Car;
                    return true;
                }
            }
            else
            {
                // Scans every Car in the scene and takes the first whose Identifier matches; the
                // search is unsorted, so with duplicate identifiers which car wins is not fixed.
                var cars = FindObjectsByType<Car>(FindObjectsSortMode.None);
                foreach (var carItem in cars)
                {
                    if (carItem.Identifier == m_TargetCar)
                    {
                        car = carItem;
                        return true;
                    }
                }
            }

            car = null;
            return false;
        }

        protected abstract void OnCarSetup();
    }
}
