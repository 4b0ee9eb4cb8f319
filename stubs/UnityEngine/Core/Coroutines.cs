// Stand-in for Unity's coroutine types (engine): Coroutine, yield instructions, and the scheduler EngineLoop drives.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal object m_Wait;
        internal float m_WaitUntilTime;
        internal Coroutine m_Child;
        internal int m_ResumeFrame;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntil) return true;
                m_WaitUntil = -1f;
                return false;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    internal static class Coroutines
    {
        private enum Phase { Update, Fixed, EndOfFrame }

        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Reset() => s_All.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Owner.m_Coroutines.Remove(c);
            s_All.Remove(c);
        }

        internal static void StopAllOf(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.m_Coroutines.ToArray()) Stop(c);
        }

        private static void Finish(Coroutine c)
        {
            Stop(c);
            foreach (Coroutine w in s_All.ToArray())
            {
                if (w.m_Done || w.m_Child != c) continue;
                w.m_Child = null;
                w.m_Wait = null;
                Advance(w);
            }
        }

        private static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.m_Done) return;
                bool more;
                try
                {
                    more = c.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    more = false;
                }
                if (c.m_Done) return;
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object y = c.m_Routine.Current;
                c.m_Wait = y;
                c.m_ResumeFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds wfs:
                        c.m_WaitUntilTime = Time.time + wfs.m_Seconds;
                        return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        c.m_Child = other;
                        return;
                    case CustomYieldInstruction cyi:
                        if (!cyi.keepWaiting) continue;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        return;
                    case IEnumerator nested:
                        var child = new Coroutine { m_Owner = c.m_Owner, m_Routine = nested };
                        c.m_Child = child;
                        c.m_Owner.m_Coroutines.Add(child);
                        s_All.Add(child);
                        Advance(child);
                        return;
                    default:
                        return;
                }
            }
        }

        private static bool Ready(Coroutine c, Phase phase)
        {
            object w = c.m_Wait;
            if (phase == Phase.Update && Time.frameCount < c.m_ResumeFrame) return false;
            switch (w)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= c.m_WaitUntilTime;
                case Coroutine _:
                    return false;
                case CustomYieldInstruction cyi:
                    return phase == Phase.Update && !cyi.keepWaiting;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case IEnumerator _:
                    return false;
                default:
                    return phase == Phase.Update;
            }
        }

        private static void Run(Phase phase)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done || c.m_Child != null) continue;
                // A destroyed owner or one on an inactive object only pauses its coroutines here:
                // they stay listed and are skipped each phase, while Unity stops them when the
                // MonoBehaviour is destroyed or its GameObject is deactivated.
                if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy)
                {
                    continue;
                }
                bool ready;
                try
                {
                    ready = Ready(c, phase);
                }
                catch (Exception e)
                {
                    // As Unity: a wait condition that throws is logged and its coroutine ends.
                    Debug.LogException(e, c.m_Owner);
                    Stop(c);
                    continue;
                }
                if (ready) Advance(c);
            }
        }

        internal static void RunUpdate() => Run(Phase.Update);
        internal static void RunFixed() => Run(Phase.Fixed);
        internal static void RunEndOfFrame() => Run(Phase.EndOfFrame);
    }
}
