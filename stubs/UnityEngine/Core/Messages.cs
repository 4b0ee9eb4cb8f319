// Stand-in for Unity's script message dispatch (engine): finds Awake/Update/... by reflection on the most-derived type, cached.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Reflection stands in for the engine's message lookup: Find walks from the most-derived type
    /// up through its base types, stopping at the engine base classes, takes the match with the
    /// fewest parameters, and caches the result per type, name and limit, misses included; Table
    /// bundles the lifecycle methods, and Invoke logs an exception from the call instead of
    /// throwing it.
    /// </summary>
    internal sealed class MessageTable
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
    }

    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Named = new Dictionary<(Type, string, int), MethodInfo>();

        private static bool IsEngineBase(Type t) =>
            t == null || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Behaviour) ||
            t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        internal static MethodInfo Find(Type type, string name, int maxParams)
        {
            if (s_Named.TryGetValue((type, name, maxParams), out MethodInfo found)) return found;
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
            {
                found = t.GetMethods(Flags)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxParams)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (found != null) break;
            }
            s_Named[(type, name, maxParams)] = found;
            return found;
        }

        internal static MessageTable Table(Type type)
        {
            if (s_Tables.TryGetValue(type, out MessageTable table)) return table;
            table = new MessageTable
            {
                Awake = Find(type, "Awake", 0),
                OnEnable = Find(type, "OnEnable", 0),
                Start = Find(type, "Start", 0),
                Update = Find(type, "Update", 0),
                LateUpdate = Find(type, "LateUpdate", 0),
                FixedUpdate = Find(type, "FixedUpdate", 0),
                OnDisable = Find(type, "OnDisable", 0),
                OnDestroy = Find(type, "OnDestroy", 0),
                OnApplicationQuit = Find(type, "OnApplicationQuit", 0)
            };
            s_Tables[type] = table;
            return table;
        }

        internal static object Invoke(Object target, MethodInfo method) => Invoke(target, method, null);

        private static object Invoke(Object target, MethodInfo method, object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        internal static object Call(Object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m == null)
            {
                Debug.LogError($"Method '{name}' not found on {target.GetType().Name}.");
                return null;
            }
            return Invoke(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        internal static bool Send(Object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m == null) return false;
            Invoke(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }
    }
}
