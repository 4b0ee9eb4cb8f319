/*
 * Restores a FillDentsTaskTracker from an ES3 save, reading back the state and task reference
 * written by the shared base type.
 */
using ES3Types;
using UnityEngine.Scripting;

namespace Dalmelix.Vehicles {
    
    [Preserve]
    public class ES3Type_FillDentsTaskTracker : ES3Type_ITaskTracker<FillDentsTaskTracker> {
        public override object Read<T>(ES3Reader reader) {
            FillDentsTaskTracker tracker = FillDentsTaskTracker.Empty;
            // Read in Write's order, state then task id; the body module is only attached later in
            // LoadInitialize.
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            tracker.LoadState(state, taskRefId);
            return tracker;
        }
    }

}
