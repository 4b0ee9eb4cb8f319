using MELRALIX.Saving;
using PolymindGames.UserInterface;
using UnityEngine;

namespace Simplicity.SaveSystem.UI
{
    /// <summary>
    /// Defines metadata associated with a save file, used for displaying information in save slots, 
    /// inside game load menus or summaries.
    /// </summary>
    public interface ISaveData
    {
        /// <summary>
        /// Gets the unique identifier for the save slot.
        /// </summary>
        int SlotID { get; }

        /// <summary>
        /// Indicates whether the save slot contains valid save data.
        /// </summary>
        bool HasData { get; }
        
        /// <summary>
        /// Gets the preview image representing the saved game state.
        /// </summary>
        Texture2D Icon { get; }
        
        /// <summary>
        /// Gets the display title for the save entry.
        /// </summary>
        string Title { get; }
        
        /// <summary>
        /// Gets the total amount of time the player has been playing, in seconds.
        /// </summary>
        float PlayTime { get; }
        
        /// <summary>
        /// Gets the date and time when the save was created or last modified.
        /// </summary>
        string SaveDate { get; }
        
        /// <summary>
        /// Gets the category of the save file, such as manual, autosave, or quicksave.
        /// </summary>
        SaveType SaveType { get; }
    }
}
