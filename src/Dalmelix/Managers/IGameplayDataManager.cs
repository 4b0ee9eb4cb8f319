/*
 * Gameplay manager that tracks play time and the seconds since the last save, with generic
 * key-value storage.
 */
using Dalmelix.Interactables;
using Newtonsoft.Json;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Managers
{
    public interface IGameplayDataManager : IGameplayManager
    {
        float PlayTime { get; }
        float SecondsSinceLastSave { get; }
        /// <summary>
        /// The caller passes a default value of type T, so every read names its own fallback.
        /// </summary>
        T GetValue<T>(string key, T defaultValue);
        void SetValue<T>(string key, T value);
    }
}
