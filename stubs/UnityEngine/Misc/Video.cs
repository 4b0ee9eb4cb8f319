// Stand-in for Unity's video module (engine): a player that prepares at once and plays its clip over the stand-in clock; no frames.
namespace UnityEngine.Video
{
    public enum VideoTimeReference
    {
        Freerun,
        InternalTime,
        ExternalTime
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly
    }

    public class VideoClip : Object
    {
        [SerializeField] private double m_Length;
        [SerializeField] private ushort m_AudioTrackCount = 1;

        public double length => m_Length;
        public ushort audioTrackCount => m_AudioTrackCount;
    }

    public class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private bool m_Looping;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private VideoAudioOutputMode m_AudioOutputMode = VideoAudioOutputMode.Direct;
        private bool m_Playing;
        private double m_Time;
        private float m_Since;

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                isPrepared = false;
            }
        }

        public bool isLooping { get => m_Looping; set => m_Looping = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public VideoAudioOutputMode audioOutputMode { get => m_AudioOutputMode; set => m_AudioOutputMode = value; }
        public float playbackSpeed { get; set; } = 1f;
        public float targetCameraAlpha { get; set; } = 1f;
        public VideoTimeReference timeReference { get; set; }
        public double externalReferenceTime { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPaused => !isPlaying;

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        public double time
        {
            get
            {
                Advance();
                return m_Time;
            }
            set
            {
                Advance();
                m_Time = value;
            }
        }

        // Playback runs on game time; a clip that does not loop stops at its end.
        private void Advance()
        {
            // Every read of isPlaying or time moves playback forward from Time.time. This stub
            // never reads timeReference or externalReferenceTime, whereas Unity can follow an
            // external clock.
            float now = Time.time;
            if (m_Playing)
            {
                m_Time += (now - m_Since) * playbackSpeed;
                double length = m_Clip != null ? m_Clip.length : 0.0;
                if (m_Time >= length)
                {
                    if (m_Looping && length > 0.0) m_Time %= length;
                    else m_Playing = false;
                }
            }
            m_Since = now;
        }

        /// <summary>
        /// Preparation finishes at once here. In Unity it runs asynchronously, so isPrepared turns
        /// true only later.
        /// </summary>
        public void Prepare() => isPrepared = true;

        public void Play()
        {
            Advance();
            isPrepared = true;
            m_Playing = true;
        }

        public void Pause()
        {
            Advance();
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0.0;
        }

        /// <summary>
        /// The body is empty here, while Unity sets the volume of that direct audio track.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }
    }
}
