/*
 * Tracks, per job UniqueID, a StringLocker to which objects are added and from which they are
 * removed. A job counts as locked when its entry reports IsLocked. Entries are created on demand
 * by AddLocker and RemoveLocker. IsLocked never creates one and returns false for an id it has not
 * seen.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dalmelix.Jobs;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Managers
{
    public class JobsLocker
    {
        public Dictionary<string, StringLocker> Lockers = new();

        public bool IsLocked(Job job) => Lockers.TryGetValue(job.UniqueID, out StringLocker locker) && locker.IsLocked;

        public void AddLocker(Job job, Object locker)
        {
            SetupInstance(job.UniqueID);
            // SetupInstance guarantees the entry exists, so the indexer here cannot throw
            // KeyNotFoundException.
            Lockers[job.UniqueID].AddLocker(locker);
        }
        
        public void RemoveLocker(Job job, Object locker)
        {
            SetupInstance(job.UniqueID);
            Lockers[job.UniqueID].RemoveLocker(locker);
        }

        /// <summary>
        /// Inlining is only a hint to the JIT. The method creates an empty StringLocker for an id
        /// that has none and leaves existing entries untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetupInstance(string id)
        {
            if (!Lockers.ContainsKey(id))
                Lockers.TryAdd(id, new StringLocker());
        }
    }
}
