using System;
using UnityEngine;

namespace MELRALIX.Saving
{
    /// <summary>
    /// Represents different types of save operations within the game.
    /// </summary>
    public enum SaveType
    {
        /// <summary>
        /// A manual save that can contain a custom name/description and a screenshot.
        /// </summary>
        ManualSave = 0,

        /// <summary>
        /// An automatic save triggered by the game at certain points.
        /// </summary>
        AutoSave = 1,

        /// <summary>
        /// A quick save that lacks a name or screenshot, used for rapid saving.
        /// </summary>
        QuickSave = 2,
    }

    /// <summary>
    /// Flags enum, so triggers combine with |. For example, JobCompleted | QuestCompleted = 3.
    /// </summary>
    [Flags]
    public enum AutoSaveTrigger
    {
        Non = 0,
        
        JobCompleted = 1 << 0,
        QuestCompleted = 1 << 1,

        /// <summary>
        /// Any sets every bit, so triggers added later are included automatically.
        /// </summary>
        Any = ~0,
    }
}
