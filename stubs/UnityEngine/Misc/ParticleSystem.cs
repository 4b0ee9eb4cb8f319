// Stand-in for Unity's UnityEngine.ParticleSystem (engine): play state and main-module values, no particles.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public partial class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        private bool m_Playing;
        private float m_StartTime;

        // A system that does not loop stops by itself once its duration has run.
        public bool isPlaying
        {
            get
            {
                if (m_Playing && !m_Looping && Time.time - m_StartTime >= m_Duration) m_Playing = false;
                return m_Playing;
            }
        }

        public MainModule main => new MainModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying) continue;
                ps.m_Playing = true;
                ps.m_StartTime = Time.time;
            }
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // stopBehavior is ignored, as there are no particles to clear.
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false;
        }

        public void Clear(bool withChildren = true)
        {
        }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Looping; set => m_System.m_Looping = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
