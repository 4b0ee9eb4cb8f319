/*
 * Restores a ChangePartTaskTracker from an ES3 save by reading back the state and task reference
 * that the shared base type writes.
 */
using ES3Types;
using UnityEngine.Scripting;

namespace Dalmelix.Vehicles {
    
    [Preserve]
    public class ES3Type_ChangePartTaskTracker : ES3Type_ITaskTracker<ChangePartTaskTracker> {
        public override object Read<T>(ES3Reader reader) {
            ChangePartTaskTracker tracker = ChangePartTaskTracker.Empty;
            // Read in the order Write stored them, state before task id; LoadInitialize must still
            // run later.
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            tracker.LoadState(state, taskRefId);
            return tracker;
        }
    }

}
