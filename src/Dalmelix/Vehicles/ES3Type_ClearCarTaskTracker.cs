/*
 * Restores a ClearCarTaskTracker from an ES3 save by reading back the state and task reference
 * that the shared base type writes.
 */
using ES3Types;
using UnityEngine.Scripting;

namespace Dalmelix.Vehicles {
    
    [Preserve]
    public class ES3Type_ClearCarTaskTracker : ES3Type_ITaskTracker<ClearCarTaskTracker> {
        public override object Read<T>(ES3Reader reader) {
            ClearCarTaskTracker tracker = ClearCarTaskTracker.Empty;
            // Same order as Write: the state, then the task id; the tracker is only wired later by
            // LoadInitialize.
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            tracker.LoadState(state, taskRefId);
            return tracker;
        }
    }

}
