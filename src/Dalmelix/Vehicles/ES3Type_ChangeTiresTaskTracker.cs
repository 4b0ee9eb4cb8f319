/*
 * Restores a ChangeTiresTaskTracker from an ES3 save, reading back the state and task reference
 * written by the shared base type.
 */
using ES3Types;
using UnityEngine.Scripting;

namespace Dalmelix.Vehicles {
    
    [Preserve]
    public class ES3Type_ChangeTiresTaskTracker : ES3Type_ITaskTracker<ChangeTiresTaskTracker> {
        public override object Read<T>(ES3Reader reader) {
            ChangeTiresTaskTracker tracker = ChangeTiresTaskTracker.Empty;
            // State comes first and task id second, matching Write; the tracker stays unwired
            // until LoadInitialize.
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            tracker.LoadState(state, taskRefId);
            return tracker;
        }
    }

}
