/*
 * Easy Save type that saves a jobs spawn locker's StartTriggered flag through the shared generic
 * base.
 */
using Dalmelix.Gameplay.Lockers;
using ES3Types;

namespace Dalmelix.Gameplay.Lockers
{
    [UnityEngine.Scripting.Preserve]
    public class ES3_JobsSpawnLocker : ES3_IStateLocker<JobsSpawnLocker>
    {
    }
}
