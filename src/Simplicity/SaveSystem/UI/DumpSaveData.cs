/*
 * Save entry that carries only a slot number. HasData is always false, and every other property
 * stays at its default (null, zero or the default SaveType).
 */
using MELRALIX.Saving;
using UnityEngine;

namespace Simplicity.SaveSystem.UI
{
    public class DumpSaveData : ISaveData
    {
        // ===== INITIALIZATION ===== //
        
        public DumpSaveData(int slotID)
        {
            SlotID = slotID;
        }
        
        
        // ===== PROPERTIES ===== //

        public int SlotID { get; }
        
        public bool HasData => false;

        public Texture2D Icon { get; }

        public string Title { get; }

        public float PlayTime { get; }

        public string SaveDate { get; }

        public SaveType SaveType { get; }
    }
}
