/*
 * Holds one job assignment: the job, the car it applies to, and whether that car is garaged and
 * whether the job is accepted. It also answers completion and mess checks by reading the car's
 * modules. When restored from a save, the car is not resolved immediately. Its lookup is deferred
 * to GameplayManager.LoadingObjectsState, so Car is unset until that event fires.
 */
using Dalmelix.Interactables;
using Dalmelix.Jobs;
using Dalmelix.UI;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    public class JobData 
    {
        public Car Car;
        public Job Job;
        

        public bool IsGaraged { get; set; }
        public bool IsAccepted { get; set; }

        public JobData(){}
        
        public JobData(Car car, Job job, bool isIsGaraged)
        {
            Car = car;
            Job = job;
            IsGaraged = isIsGaraged;
        }

        public void LoadState(long carRef, Job job, bool isGaraged, bool isAccepted)
        {
            Job = job;
            IsGaraged = isGaraged;
            IsAccepted = isAccepted;

            // carRef is resolved through Easy Save's reference manager when LoadingObjectsState
            // fires. If the reference is not found or is not a Car, the as cast leaves Car null.
            GameplayManager.LoadingObjectsState += () => Car = ES3Internal.ES3ReferenceMgrBase.Current.Get(carRef) as Car;
        }
        
        /// <summary>
        /// Returns false when the car has no ICarJobsModule, rather than treating a missing module
        /// as done.
        /// </summary>
        public bool AreTasksCompleted() => Car.TryGetModule(out Dalmelix.Vehicles.ICarJobsModule jobToCheck) && jobToCheck.AreTasksCompleted();

        
        /// <summary>
        /// True when the car's total mess is outside the job's allowed range or the mess reports
        /// any blocker. HasTooMuchMess below applies only the range test.
        /// </summary>
        public bool IsMessBlocked()
        {
            MessConfig jobMessConfig = Job.Mess;
            var carMess = Car.GetModule<Dalmelix.Vehicles.ICarMessModule>().CalculateMess();
            return !jobMessConfig.IsMessInRange(carMess.GetTotal()) || carMess.HasBlockers();
        }

        public bool HasTooMuchMess()
        {
            MessConfig jobMessConfig = Job.Mess;
            var carMess = Car.GetModule<Dalmelix.Vehicles.ICarMessModule>().CalculateMess();
            // Only the range check applies here, so a car whose total is outside the job's mess
            // range gives true whether it is above or below the range.
            return !jobMessConfig.IsMessInRange(carMess.GetTotal());
        }
    }
}
