// Stand-in for Unity's UnityEngine.Events (engine): UnityEvent and UnityAction delegates; the persistent calls that content sets (the inspector's wiring) run before the runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // One call that a scene sets on an event: a method of an object or asset, with a fixed argument or the event's own.
    [Serializable]
    public sealed class PersistentCall
    {
        public Object Target;
        public string Method;
        public object Argument;
        public bool HasArgument;

        internal void Invoke(object[] args)
        {
            if (!Target) return;
            object[] values = HasArgument ? new[] { Argument } : args;
            MethodInfo[] methods = Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == Method).ToArray();
            MethodInfo method = methods.FirstOrDefault(m => Fits(m, values)) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null)
            {
                Debug.LogError($"{Target.GetType().Name} has no method {Method} that an event can call");
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            method.Invoke(Target, parameters.Length == 0 ? null : parameters.Select((p, i) => Convert(values[i], p.ParameterType)).ToArray());
        }

        private static bool Fits(MethodInfo method, object[] values)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return parameters.Length > 0 && parameters.Length == values.Length &&
                parameters.Select((p, i) => values[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(values[i]) || values[i] is IConvertible && p.ParameterType.IsPrimitive).All(ok => ok);
        }

        private static object Convert(object value, Type type) =>
            value is IConvertible && type.IsPrimitive ? System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture) : value;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private readonly List<Delegate> m_Listeners = new List<Delegate>();
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void AddPersistentCall(PersistentCall call) => m_PersistentCalls.Add(call);

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(args);
        }

        protected void AddDelegate(Delegate call)
        {
            if (call != null) m_Listeners.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            // Only the first listener equal to the given delegate is removed here, whereas Unity
            // removes every matching runtime listener, so a listener added twice in Unity is gone
            // after one RemoveListener call.
            int i = m_Listeners.FindIndex(d => d.Equals(call));
            if (i >= 0) m_Listeners.RemoveAt(i);
        }

        protected Delegate[] Snapshot() => m_Listeners.ToArray();

        public void RemoveAllListeners() => m_Listeners.Clear();

    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(arg0, arg1, arg2);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistent(arg0, arg1, arg2, arg3);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
