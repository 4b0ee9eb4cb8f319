/*
 * Abstract base for the tasks a Job lists. Tasks are serialized by reference inside Job, and RefID
 * is the key that Job.TryGetTask searches for.
 */
using MELRALIX.Utility;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Jobs
{
    [System.Serializable]
    public abstract class Task
    {
        public TaskGroup Group;
        /// <summary>
        /// FormerlySerializedAs keeps descriptions saved under the old field name "Description".
        /// </summary>
        [SerializeField, FormerlySerializedAs("Description")] protected LocalizedString m_Description;

        public long RefID = -1;

        /// <summary>
        /// Called with the job's car so that a subclass can bind to it.
        /// </summary>
        public abstract void Setup(Vehicles.Car car);
        public virtual string Description => m_Description.GetLocalizedString();
        protected virtual string m_GroupName => string.Empty;
        protected virtual string m_DescriptionSource => string.Empty;

        public virtual void OnValidate()
        {
            
        }   
    }
}
