/*
 * Finds a shared prefab list of SaveableObjects from Resources on demand and announces when any
 * database asset is enabled.
 */
using UnityEngine;
using System;

namespace PolymindGames.SaveSystem
{
    [CreateAssetMenu(menuName = "Polymind Games/Saving/Prefab Database")]
    public sealed class PrefabDatabase : ScriptableObject
    {
        public static event Action Enabled;
        /// <summary>
        /// A null assignment becomes an empty array, so Prefabs never returns null.
        /// </summary>
        public SaveableObject[] Prefabs { get => m_Prefabs; set => m_Prefabs = value ?? Array.Empty<SaveableObject>(); }
        void OnEnable() => Enabled?.Invoke();
        
        [SerializeField] SaveableObject[] m_Prefabs = Array.Empty<SaveableObject>();
        static PrefabDatabase s_Instance;
        
        public static PrefabDatabase Default 
        {
            get
            {
                if (s_Instance == null)
                {
                    // An empty path searches every Resources folder; if several databases exist,
                    // the first returned is used. If none exists, Default returns null and the
                    // search repeats on the next access.
                    var assets = Resources.LoadAll<PrefabDatabase>("");
                    if (assets != null && assets.Length > 0)
                        s_Instance = assets[0];
                }
                
                return s_Instance;
            }
        }
    }
}
