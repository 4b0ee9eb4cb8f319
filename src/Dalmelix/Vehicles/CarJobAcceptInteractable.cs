/*
 * An interactable titled with the customer name of the linked job module's current job, falling
 * back to the base title without module or job.
 */
using Dalmelix.Interactables;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    public class CarJobAcceptInteractable : ExtendedInteractable
    {
        [SerializeField]
        private CarJobsModule _carJobsModule;

        // Properties
        public override string Title => _carJobsModule != null && _carJobsModule.Job != null
            ? _carJobsModule.Job.Customer.Name
            : base.Title;
    }
}
