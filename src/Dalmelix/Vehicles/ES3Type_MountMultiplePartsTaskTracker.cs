/*
 * Restores a MountMultiplePartsTaskTracker from an ES3 save by reading back the state and task
 * reference that the shared base type writes.
 */
using ES3Types;
using UnityEngine.Scripting;

namespace Dalmelix.Vehicles {
    
    [Preserve]
    public class ES3Type_MountMultiplePartsTaskTracker : ES3Type_ITaskTracker<MountMultiplePartsTaskTracker> {
        public override object Read<T>(ES3Reader reader) {
            MountMultiplePartsTaskTracker tracker = MountMultiplePartsTaskTracker.Empty;
            // Read in Write's order, state then task id; slots are only collected later in
            // LoadInitialize.
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            tracker.LoadState(state, taskRefId);
            return tracker;
        }
    }

}
