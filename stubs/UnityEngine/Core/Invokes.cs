// Stand-in for Unity's Invoke/InvokeRepeating timers (engine): run by EngineLoop on scaled time.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Reset() => s_Entries.Clear();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Entries.Add(new Entry { Owner = owner, Method = method, Due = Time.time + System.Math.Max(0f, time), Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_Entries)
            {
                if (e.Owner == (object)owner && (method == null || e.Method == method)) e.Cancelled = true;
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            s_Entries.Exists(e => !e.Cancelled && e.Owner == (object)owner && (method == null || e.Method == method));

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.Cancelled) continue;
                if (!e.Owner)
                {
                    e.Cancelled = true;
                    continue;
                }
                if (Time.time < e.Due) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else if (e.Repeat == 0f) e.Due = Time.time + Time.deltaTime;
                else e.Cancelled = true;
                Messages.Call(e.Owner, e.Method, null);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }
    }
}
