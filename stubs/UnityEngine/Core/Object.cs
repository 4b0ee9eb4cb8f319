// Stand-in for Unity's UnityEngine.Object (engine): null semantics for destroyed objects, names, ids, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each constructed Object takes the next id from a static counter and is entered in s_Live,
    /// and ResetRegistry clears that table but not the counter, so ids do not repeat. The ==
    /// operator and the bool conversion treat an object with m_Destroyed set as equal to null. The
    /// Find methods read a snapshot of the table through LiveObjects, which drops destroyed
    /// objects, anything under an asset root and, unless asked, inactive ones. The Any, First and
    /// OfType forms always sort by id, so a single result is the live match with the lowest id.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public partial class Object
    {
        private static int s_NextInstanceId;
        internal static readonly Dictionary<int, Object> s_Live = new Dictionary<int, Object>();

        private int m_InstanceID;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public Object()
        {
            m_InstanceID = ++s_NextInstanceId;
            s_Live[m_InstanceID] = this;
        }

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? string.Empty;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        internal void AssignNewInstanceId()
        {
            m_InstanceID = ++s_NextInstanceId;
            s_Live[m_InstanceID] = this;
        }

        internal static void ResetRegistry()
        {
            s_Live.Clear();
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, other as Object);
        }
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return lhs.m_Destroyed;
            if (lhsNull) return rhs.m_Destroyed;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => (object)exists != null && !exists.m_Destroyed;

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored and any live object is destroyed at once, unlike Unity,
        /// which refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj) return;
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!go) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_Scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            foreach (Object o in s_Live.Values.ToArray())
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
                if ((o as GameObject ?? (o as Component)?.gameObject)?.transform.root.gameObject.m_IsAsset == true) continue;
                if (!includeInactive)
                {
                    if (o is GameObject go && !go.activeInHierarchy) continue;
                    if (o is Component c && (!c.gameObject || !c.gameObject.activeInHierarchy)) continue;
                }
                if (o is Component comp && (object)comp.gameObject == null) continue;
                yield return o;
            }
        }

        private static Object[] FindAll(Type type, bool includeInactive, bool sorted)
        {
            IEnumerable<Object> all = LiveObjects(type, includeInactive);
            return sorted ? all.OrderBy(o => o.m_InstanceID).ToArray() : all.ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindAll(typeof(T), false, sortMode == FindObjectsSortMode.InstanceID).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID).Cast<T>().ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) =>
            FindAll(type, false, sortMode == FindObjectsSortMode.InstanceID);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) =>
            FindAll(type, findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID);
        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            (T)FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, true).FirstOrDefault();
        public static Object FindAnyObjectByType(Type type) => FindAll(type, false, true).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            FindAnyObjectByType<T>(findObjectsInactive);
        public static T FindObjectOfType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            FindAnyObjectByType<T>(includeInactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude);
        public static Object FindObjectOfType(Type type) => FindAll(type, false, true).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive, true).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindAll(typeof(T), includeInactive, true).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false, true);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindAll(type, includeInactive, true);
    }
}
