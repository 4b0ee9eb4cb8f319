/*
 * Root object of the preferences file. Json.NET serializes its fields, and it holds the settings
 * tree.
 */
using System;
using Newtonsoft.Json;

namespace MELRALIX.Progress
{
    [JsonObject(memberSerialization: MemberSerialization.Fields)]
    [Serializable]
    public class PlayerData
    {
        public Settings Settings = new Settings(); 
    }
}
