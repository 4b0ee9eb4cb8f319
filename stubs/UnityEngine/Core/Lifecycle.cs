// Stand-in for Unity's object lifecycle (engine): Awake/OnEnable/OnDisable/OnDestroy as objects are added, (de)activated and destroyed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                EngineLoop.Register(mb);
                if (c.m_GameObject.activeInHierarchy) Activate(mb);
            }
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            MessageTable t = Messages.Table(mb.GetType());
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Invoke(mb, t.Awake);
            }
            if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_EnabledCalled && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnabledCalled = true;
                Messages.Invoke(mb, t.OnEnable);
            }
        }

        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = false;
            Messages.Invoke(mb, Messages.Table(mb.GetType()).OnDisable);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Activate(mb);
            else Deactivate(mb);
        }

        internal static void AwakeScriptable(ScriptableObject so)
        {
            MessageTable t = Messages.Table(so.GetType());
            Messages.Invoke(so, t.Awake);
            Messages.Invoke(so, t.OnEnable);
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.m_GameObject);
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
            return list;
        }

        internal static void SetActive(GameObject go, bool value) => ChangeHierarchy(go, () => go.m_ActiveSelf = value);

        internal static void ChangeHierarchy(GameObject go, Action mutate)
        {
            List<GameObject> subtree = Subtree(go);
            bool[] before = subtree.Select(g => g.activeInHierarchy).ToArray();
            mutate();
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject g = subtree[i];
                if (g.m_Destroyed || !before[i] || g.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    Deactivate(mb);
                    Coroutines.StopAllOf(mb);
                }
            }
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject g = subtree[i];
                if (before[i]) continue;
                foreach (MonoBehaviour mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!g.activeInHierarchy) break;
                    Activate(mb);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform tr:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                // Any component other than a Transform is destroyed here even when another
                // component on the object requires it through RequireComponent; Unity refuses that
                // removal and logs an error.
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Deactivate(mb);
                        if (mb.m_Awoken) Messages.Invoke(mb, Messages.Table(mb.GetType()).OnDestroy);
                        ForgetBehaviour(mb);
                    }
                    c.m_GameObject?.m_Components.Remove(c);
                    MarkDestroyed(c);
                    break;
                case ScriptableObject so:
                    MessageTable t = Messages.Table(so.GetType());
                    Messages.Invoke(so, t.OnDisable);
                    Messages.Invoke(so, t.OnDestroy);
                    MarkDestroyed(so);
                    break;
                default:
                    MarkDestroyed(obj);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> subtree = Subtree(go);
            List<MonoBehaviour> behaviours = subtree.SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in behaviours) Deactivate(mb);
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Awoken && !mb.m_Destroyed) Messages.Invoke(mb, Messages.Table(mb.GetType()).OnDestroy);
            }
            foreach (MonoBehaviour mb in behaviours) ForgetBehaviour(mb);
            Transform parent = go.transform.m_Parent;
            parent?.m_Children.Remove(go.transform);
            go.transform.m_Parent = null;
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components) MarkDestroyed(c);
                MarkDestroyed(g);
            }
        }

        private static void ForgetBehaviour(MonoBehaviour mb)
        {
            Coroutines.StopAllOf(mb);
            Invokes.Cancel(mb, null);
            EngineLoop.Unregister(mb);
        }

        private static void MarkDestroyed(Object o)
        {
            o.m_Destroyed = true;
            Object.s_Live.Remove(o.GetInstanceID());
        }
    }
}
