// Stand-in for DOTween's DOTween class and tween settings (DOTween package): tweens advance after each frame's Update by Time.deltaTime.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();

        static DOTween()
        {
            EngineLoop.AfterUpdate += Update;
            EngineLoop.Resetting += () => s_Tweens.Clear();
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Make<float, float, FloatOptions>(getter, setter, endValue, duration, PlugSet.Float, null);

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Make<int, int, NoOptions>(getter, setter, endValue, duration, PlugSet.Int, null);

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            s_Tweens.Add(sequence);
            return sequence;
        }

        /// <summary>
        /// Only tweens whose target equals targetOrId are matched here; DOTween also matches tweens
        /// by an id set with SetId, which this stub does not offer.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.active || !Equals(t.target, targetOrId)) continue;
                t.Kill(complete);
                killed++;
            }
            return killed;
        }

        internal static TweenerCore<T1, T2, TO> Make<T1, T2, TO>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Plugin<T1, T2> plugin, object target)
            where TO : struct
        {
            var tween = new TweenerCore<T1, T2, TO>
            {
                getter = getter,
                setter = setter,
                endValue = endValue,
                duration = Math.Max(0f, duration),
                plugin = plugin,
                target = target,
            };
            s_Tweens.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.active || !t.isPlaying) continue;
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.Kill(false);
                    continue;
                }
                try
                {
                    t.Advance(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween's target or callback failed and the tween was killed: " + e.Message);
                    t.Kill(false);
                }
            }
            s_Tweens.RemoveAll(t => !t.active);
        }
    }

    internal static class PlugSet
    {
        public static readonly Plugin<float, float> Float = new Plugin<float, float>
        {
            Read = v => v,
            Add = (a, b) => a + b,
            Distance = (a, b) => Math.Abs(b - a),
            Evaluate = (a, b, t) => a + (b - a) * t,
        };

        public static readonly Plugin<float, float> Alpha = new Plugin<float, float>
        {
            Read = v => v,
            Add = (a, b) => a + b,
            Distance = (a, b) => 1f,
            Evaluate = (a, b, t) => a + (b - a) * t,
        };

        public static readonly Plugin<int, int> Int = new Plugin<int, int>
        {
            Read = v => v,
            Add = (a, b) => a + b,
            Distance = (a, b) => Math.Abs(b - a),
            Evaluate = (a, b, t) => (int)Math.Round(a + (b - a) * (double)t),
        };

        public static readonly Plugin<Vector3, Vector3> Vector = new Plugin<Vector3, Vector3>
        {
            Read = v => v,
            Add = (a, b) => a + b,
            Distance = (a, b) => (b - a).magnitude,
            Evaluate = Vector3.LerpUnclamped,
        };

        public static readonly Plugin<Vector3, Vector3> ShortestEuler = new Plugin<Vector3, Vector3>
        {
            Read = v => v,
            Add = (a, b) => a + b,
            Prepare = (a, b) => new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x), a.y + Mathf.DeltaAngle(a.y, b.y), a.z + Mathf.DeltaAngle(a.z, b.z)),
            Distance = (a, b) => (b - a).magnitude,
            Evaluate = Vector3.LerpUnclamped,
        };

        public static readonly Plugin<Quaternion, Quaternion> Rotation = new Plugin<Quaternion, Quaternion>
        {
            Read = v => v,
            Add = (a, b) => a * b,
            Distance = Quaternion.Angle,
            Evaluate = Quaternion.SlerpUnclamped,
        };
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = Math.Max(0f, delay);
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.isRelative = isRelative;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Insert(atPosition, t, null);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.Insert(atPosition, null, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t.Kill(complete);

        public static T Pause<T>(this T t) where T : Tween
        {
            t.isPlaying = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active) t.isPlaying = true;
            return t;
        }

        public static void Restart(this Tween t)
        {
            if (!t.active) return;
            t.Rewind();
            t.isPlaying = true;
        }
    }
}
