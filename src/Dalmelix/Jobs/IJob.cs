/*
 * Abstract job source whose subclasses resolve to a concrete Job for a given jobs manager.
 */
using Dalmelix.Managers;

namespace Dalmelix.Jobs
{
    public abstract class IJob : UniqueScriptableObject
    {
        public abstract Job Get(IJobsManager manager);
    }
}
