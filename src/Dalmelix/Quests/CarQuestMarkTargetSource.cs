/*
 * Base for quest mark sources tied to one car. On quest mark activation it resolves the car and
 * stores it in `Car`, then calls the subclass's `OnCarSetup`, but only when a car was found. With
 * no `_carIdentifier`, the car of the active garaged job is used; otherwise the level manager
 * looks the car up by identifier.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests
{
    public abstract class CarQuestMarkTargetSource : QuestMarkTargetSource
    {
        [SerializeField]
        private CarIdentifier _carIdentifier;

        private Car _car;

        protected abstract void OnCarSetup();

        public Car Car
        {
            get { return _car; }
            set { _car = value; }
        }

        protected override void OnQuestMarkActivated()
        {
            // `_car` is the out argument, so a failed lookup sets `Car` to null rather than
            // keeping the previous car.
            if (SetupCar(_carIdentifier, out _car))
            {
                OnCarSetup();
            }
        }

        private bool SetupCar(CarIdentifier carIdentifier, out Car car)
        {
            // A null identifier means "the car currently in the garage". It only resolves when a
            // jobs manager exists and a garaged job is active.
            if (carIdentifier == null)
            {
                if (GameplayManager.TryGetManager<IJobsManager>(out var jobsManager) && jobsManager.IsGaragedJobActive)
                {
                    var garagedJob = jobsManager.GetGaragedJob();
                    car = garagedJob.Car;
                    return true;
                }
            }
            else
            {
                if (GameplayManager.TryGetManager<ILevelManager>(out var levelManager) && levelManager.TryGetCar(carIdentifier, out var foundCar))
                {
                    car = foundCar;
                    return true;
                }
            }

            car = null;
            return false;
        }
    }
}
