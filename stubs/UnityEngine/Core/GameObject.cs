// Stand-in for Unity's UnityEngine.GameObject (engine): components, activation, tags, layers, scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        internal bool m_IsAsset;
        private Transform m_Transform;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.SceneForNewObjects;
            Type transformType = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_Transform = (Transform)Activator.CreateInstance(transformType, true);
            AttachComponent(m_Transform);
            if (components == null) return;
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        internal GameObject(string name, Transform transform, bool activeSelf)
        {
            this.name = name;
            m_ActiveSelf = activeSelf;
            m_Scene = SceneManager.SceneForNewObjects;
            m_Transform = transform;
            AttachComponent(m_Transform);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.m_GameObject = this;
            replacement.CopyFrom(old);
            int index = m_Components.IndexOf(old);
            m_Components[index] = replacement;
            m_Transform = replacement;
            old.m_Destroyed = true;
            s_Live.Remove(old.GetInstanceID());
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// A plain property with no range check here; Unity logs an error when the layer is set
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any string is stored here and null or empty becomes "Untagged", whereas Unity throws
            // when the tag is not defined in its tag list.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// Compares the strings only; Unity reports an error when the tag asked for is not a
        /// defined tag.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public Scene scene => transform.root.gameObject.m_Scene;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // Calling this on a destroyed object silently does nothing here, whereas Unity throws
            // an exception when a destroyed object is used.
            if (m_Destroyed || m_ActiveSelf == value) return;
            Lifecycle.SetActive(this, value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Returns null for a destroyed object, where Unity throws on use of a destroyed
            // object.
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return null;
                Transform t = (Transform)Activator.CreateInstance(componentType, true);
                ReplaceTransform(t);
                return t;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
            {
                foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt != null && !rt.IsAbstract && !rt.IsInterface && GetComponent(rt) == null) AddComponent(rt);
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillDefaults(c);
            AttachComponent(c);
            Lifecycle.OnComponentAdded(c);
            return c;
        }

        internal IEnumerable<Component> LiveComponents() => m_Components.Where(c => !c.m_Destroyed);

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t) return t;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(string type) =>
            m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return (object)component != null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(m_Components.Where(c => !c.m_Destroyed).OfType<T>());
        }

        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T c in ComponentsInChildren<T>(includeInactive)) return c;
            return default;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            ComponentsInChildren<Component>(includeInactive).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren<T>(includeInactive).ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(ComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            ComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (T c in ComponentsInParent<T>(includeInactive)) return c;
            return default;
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) =>
            ComponentsInParent<Component>(includeInactive).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => ComponentsInParent<T>(includeInactive).ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(ComponentsInParent<T>(includeInactive));
        }

        internal IEnumerable<T> ComponentsInChildren<T>(bool includeInactive)
        {
            if (m_Destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            foreach (Component c in m_Components.ToArray())
            {
                if (!c.m_Destroyed && c is T t) yield return t;
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                foreach (T t in child.m_GameObject.ComponentsInChildren<T>(includeInactive)) yield return t;
            }
        }

        internal IEnumerable<T> ComponentsInParent<T>(bool includeInactive)
        {
            for (Transform tr = m_Transform; tr != null; tr = tr.m_Parent)
            {
                GameObject go = tr.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && c is T t) yield return t;
                }
            }
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour mb in m_Components.OfType<MonoBehaviour>().ToArray())
            {
                if (!mb.m_Destroyed && Messages.Send(mb, methodName, value)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                string trimmed = name.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                string rootName = slash < 0 ? trimmed : trimmed.Substring(0, slash);
                foreach (GameObject root in AllActive().Where(g => g.transform.parent == null && g.name == rootName))
                {
                    if (slash < 0) return root;
                    Transform found = root.transform.Find(trimmed.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return AllActive().FirstOrDefault(g => g.name == name);
        }

        /// <summary>
        /// An undefined tag gives null here (or the first object carrying that string), whereas
        /// Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => AllActive().FirstOrDefault(g => g.CompareTag(tag));

        private static IEnumerable<GameObject> AllActive() =>
            LiveObjects(typeof(GameObject), false).Cast<GameObject>().OrderBy(g => g.GetInstanceID());
    }
}
