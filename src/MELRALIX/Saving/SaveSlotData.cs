using System;
using System.Globalization;
using Newtonsoft.Json;
using Simplicity.SaveSystem.UI;
using UnityEngine;

namespace MELRALIX.Saving
{
    /// <summary>
    /// One save slot: its file name and the metadata shown in the save lists. An empty slot has
    /// no data and a negative play time.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SaveSlotData : ISaveData
    {
        [JsonProperty] public int SlotID { get; private set; }
        [JsonProperty] public SaveType SaveType { get; private set; }
        [JsonProperty] public string Title { get; set; }
        [JsonProperty] public float PlayTime { get; set; } = -1f;
        [JsonProperty] public DateTime SaveTime { get; set; }

        public bool HasData { get; set; }
        public Texture2D Icon { get; set; }
        public string FileName { get; }

        public string SaveDate => HasData ? SaveTime.ToString("g", CultureInfo.CurrentCulture) : string.Empty;

        public SaveSlotData(int slotID, SaveType saveType, string fileName)
        {
            SlotID = slotID;
            SaveType = saveType;
            FileName = fileName;
        }

        /// <summary>
        /// Takes the saved metadata of another slot object read from the slot's file.
        /// </summary>
        public void CopyFrom(SaveSlotData data)
        {
            Title = data.Title;
            PlayTime = data.PlayTime;
            SaveTime = data.SaveTime;
            HasData = true;
        }

        public void Clear()
        {
            Title = null;
            PlayTime = -1f;
            SaveTime = default;
            Icon = null;
            HasData = false;
        }
    }
}
