/*
 * Carries the save slot data for starting a session. Game keeps one instance of it.
 */
using MELRALIX.Data.Scriptables;
using MELRALIX.Saving;

namespace MELRALIX
{
    public class GameInitializationData
    {
        public SaveSlotData SaveData { get; set; }
    }
}
