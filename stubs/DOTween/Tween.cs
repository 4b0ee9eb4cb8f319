// Stand-in for DOTween's tween types (DOTween package): tweens that run over the engine stand-in's time and call their callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float elapsedDelay;
        internal float position;
        internal Ease ease = Ease.OutQuad;
        internal bool isSpeedBased;
        internal bool isRelative;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool started;
        internal bool completed;
        internal Sequence sequenceParent;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;

        internal abstract void Startup();

        internal abstract void Apply(float time);

        internal virtual void Rewind()
        {
            position = 0f;
            elapsedDelay = 0f;
            completed = false;
            if (started) Apply(0f);
        }

        internal void Advance(float deltaTime)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay) return;
                deltaTime = elapsedDelay - delay;
            }
            Goto(position + deltaTime);
        }

        internal void Goto(float to)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            position = Math.Clamp(to, 0f, duration);
            Apply(position);
            onUpdate?.Invoke();
            if (position >= duration && !completed)
            {
                completed = true;
                onComplete?.Invoke();
                if (autoKill && sequenceParent == null) Kill(false);
            }
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !completed)
            {
                Goto(duration);
                if (!active) return;
            }
            active = false;
            isPlaying = false;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Entry> m_Entries = new List<Entry>();

        /// <summary>
        /// Sequences start Linear as in DOTween, but Apply never reads ease, so SetEase on a
        /// Sequence has no effect in this stub, unlike DOTween, which eases the whole sequence
        /// timeline.
        /// </summary>
        internal Sequence() => ease = Ease.Linear;

        internal void Insert(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                DOTween.s_Tweens.Remove(tween);
                tween.sequenceParent = this;
                at += tween.delay;
                tween.delay = 0f;
            }
            m_Entries.Add(new Entry { at = at, tween = tween, callback = callback });
            duration = Math.Max(duration, at + (tween?.duration ?? 0f));
        }

        internal override void Startup() { }

        internal override void Apply(float time)
        {
            foreach (Entry e in m_Entries.ToArray())
            {
                if (!active) return;
                if (time < e.at) continue;
                if (e.callback != null)
                {
                    if (e.fired) continue;
                    e.fired = true;
                    e.callback();
                }
                else if (e.tween.active && !e.tween.completed)
                {
                    e.tween.Goto(time - e.at);
                }
            }
        }

        internal override void Rewind()
        {
            for (int i = m_Entries.Count - 1; i >= 0; i--)
            {
                m_Entries[i].fired = false;
                m_Entries[i].tween?.Rewind();
            }
            position = 0f;
            elapsedDelay = 0f;
            completed = false;
        }
    }

    /// <summary>
    /// DOPlay and DOPause here only set a flag and no tween is built or driven, unlike DOTween's
    /// component, which plays and pauses the tweens it made from its inspector settings.
    /// </summary>
    public sealed class DOTweenAnimation : UnityEngine.MonoBehaviour
    {
        internal bool isPlaying;

        public void DOPlay() => isPlaying = true;

        public void DOPause() => isPlaying = false;
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal T2 startValue;
        internal T2 endValue;
        internal Plugin<T1, T2> plugin;

        internal override void Startup()
        {
            startValue = plugin.Read(getter());
            if (isRelative) endValue = plugin.Add(startValue, endValue);
            else if (plugin.Prepare != null) endValue = plugin.Prepare(startValue, endValue);
            if (isSpeedBased) duration = duration > 0f ? plugin.Distance(startValue, endValue) / duration : 0f;
        }

        internal override void Apply(float time)
        {
            setter(plugin.Evaluate(startValue, endValue, EaseManager.Evaluate(ease, time, duration)));
        }
    }

    internal sealed class Plugin<T1, T2>
    {
        public Func<T1, T2> Read;
        public Func<T2, T2, T2> Add;
        public Func<T2, T2, T2> Prepare;
        public Func<T2, T2, float> Distance;
        public Func<T2, T2, float, T1> Evaluate;
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct NoOptions { }
    public struct VectorOptions { }
}
