using UnityEngine;

namespace MELRALIX.Data
{
    /// <summary>
    /// One component of type T for the whole run: Instance finds it among the loaded objects or
    /// creates it on a new object that survives scene loads. Declares no Awake, so T may.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<T>();

                    if (_instance == null)
                    {
                        GameObject owner = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(owner);
                        _instance = owner.AddComponent<T>();
                    }
                }

                return _instance;
            }
        }
    }
}
