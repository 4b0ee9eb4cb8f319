// Stand-in for Unity's UnityEngine.Playables (engine): a director that plays its asset's duration over the stand-in clock, and a small playable graph.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>
    /// Imitates the playables API with plain objects. A director reports Playing from Play until
    /// its asset's duration has passed on Time.time, and a graph is only a list that each
    /// ScriptPlayable&lt;T&gt;.Create appends a node to. Unlike Unity, the director here builds no
    /// graph and calls no PlayableBehaviour callbacks. Nothing here advances a node's time either,
    /// so GetTime stays at 0.
    /// </summary>
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableAsset : ScriptableObject
    {
        [SerializeField] private double m_Duration;

        public virtual double duration => m_Duration;
    }

    public class PlayableDirector : Behaviour
    {
        [SerializeField] private PlayableAsset m_PlayableAsset;
        private float m_Start;
        private bool m_Playing;

        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0.0;
        public double time => m_Playing ? Math.Min(Time.time - m_Start, duration) : 0.0;

        // Playing until the asset's duration has run.
        public PlayState state
        {
            get
            {
                if (m_Playing && Time.time - m_Start >= duration) m_Playing = false;
                return m_Playing ? PlayState.Playing : PlayState.Paused;
            }
        }

        public void Play()
        {
            m_Start = Time.time;
            m_Playing = true;
        }

        public void Stop() => m_Playing = false;
    }

    public class PlayableBehaviour
    {
        public virtual void PrepareFrame(Playable playable, FrameData info)
        {
        }

        public virtual void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public virtual void OnBehaviourPause(Playable playable, FrameData info)
        {
        }

        public virtual void OnPlayableDestroy(Playable playable)
        {
        }
    }

    internal sealed class PlayableNode
    {
        internal PlayableGraph graph;
        internal PlayableBehaviour behaviour;
        internal double time;
        internal readonly List<(Playable input, float weight)> inputs = new List<(Playable, float)>();
    }

    public struct Playable
    {
        internal PlayableNode m_Node;

        public static Playable Null => default;

        public double GetTime() => m_Node?.time ?? 0.0;
        public PlayableGraph GetGraph() => m_Node?.graph ?? default;
        public int GetInputCount() => m_Node?.inputs.Count ?? 0;
        public Playable GetInput(int inputPort) => m_Node.inputs[inputPort].input;
        public float GetInputWeight(int inputIndex) => m_Node.inputs[inputIndex].weight;
        public Type GetPlayableType() => m_Node?.behaviour?.GetType();
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private Playable m_Playable;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            var node = new PlayableNode { graph = graph, behaviour = new T() };
            for (int i = 0; i < inputCount; i++) node.inputs.Add((Playable.Null, 0f));
            graph.Add(new Playable { m_Node = node });
            return new ScriptPlayable<T> { m_Playable = new Playable { m_Node = node } };
        }

        public T GetBehaviour() => m_Playable.m_Node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => playable.m_Playable;

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.m_Node != null && !(playable.m_Node.behaviour is T))
                throw new InvalidCastException($"Playable is not a ScriptPlayable<{typeof(T).Name}>");
            return new ScriptPlayable<T> { m_Playable = playable };
        }
    }

    public struct PlayableGraph
    {
        private List<Playable> m_Playables;

        public static PlayableGraph Create() => new PlayableGraph { m_Playables = new List<Playable>() };

        internal void Add(Playable playable) => m_Playables?.Add(playable);

        public Playable GetRootPlayable(int index) => m_Playables[index];
    }

    public struct PlayableOutput
    {
        internal Object m_UserData;

        public Object GetUserData() => m_UserData;
    }

    public struct FrameData
    {
        public enum EvaluationType
        {
            Evaluate,
            Playback
        }

        public EvaluationType evaluationType { get; set; }
        public float effectiveWeight { get; set; }
        public float effectiveSpeed { get; set; }
        public PlayableOutput output { get; set; }
    }
}
