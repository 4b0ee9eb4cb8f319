using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.Managers
{
    /// <summary>
    /// How a job's car is spawned: in the garage or at a given transform, accepted at once or not,
    /// behind a screen fade or not.
    /// </summary>
    public class JobSpawnConfig
    {
        public Job Job;
        public bool IsGaragedJob;
        public Transform SpawnTransform;
        public bool AutoAccept;
        public bool FadeScreen;
    }
}
