// Stand-in for Unity's audio module (engine): sources that know what and whether they play over the stand-in clock; no sound.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0
    }

    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        public float length => m_Length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private Audio.AudioMixerGroup m_Output;
        private bool m_Playing;
        private bool m_Paused;
        private float m_Position;
        private float m_Since;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Math.Clamp(value, 0f, 1f); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get => m_Output; set => m_Output = value; }

        // Playback runs on unscaled time; a clip that does not loop stops at its end.
        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing && !m_Paused;
            }
        }

        public float time
        {
            get
            {
                Advance();
                return m_Position;
            }
            set
            {
                Advance();
                m_Position = Math.Max(0f, value);
            }
        }

        private void Advance()
        {
            float now = Time.unscaledTime;
            if (m_Playing && !m_Paused)
            {
                // Negative pitch still moves forward here, at its absolute rate; Unity plays the
                // clip backwards.
                m_Position += (now - m_Since) * Math.Abs(m_Pitch);
                float length = m_Clip != null ? m_Clip.length : 0f;
                if (m_Position >= length)
                {
                    if (m_Loop && length > 0f) m_Position %= length;
                    else Stop();
                }
            }
            m_Since = now;
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Position = 0f;
            m_Since = Time.unscaledTime;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Position = 0f;
        }

        public void Pause()
        {
            Advance();
            m_Paused = m_Playing;
        }

        public void UnPause()
        {
            Advance();
            m_Paused = false;
        }

        // One-shots overlap the source's own clip and are not reported by isPlaying.
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// Does nothing: no sound and no state. Unity plays the clip once at the source's volume
        /// times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine.Networking
{
    // Nothing is sent: only file:// URLs are served, from the local disk.
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        internal UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;
        internal byte[] data;

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            string path = url.StartsWith("file://", StringComparison.Ordinal) ? url.Substring(7) : null;
            if (path != null && File.Exists(path))
            {
                data = File.ReadAllBytes(path);
                result = Result.Success;
            }
            else
            {
                result = path == null ? Result.ConnectionError : Result.DataProcessingError;
            }
            // The request is finished before SendWebRequest returns; in Unity it finishes on a
            // later frame.
            operation.Complete();
            return operation;
        }

        public void Dispose()
        {
            data = null;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored; GetContent reads a length only from a WAV header.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        // A WAV file's length comes from its header (bytes per second at offset 28); other formats are not decoded.
        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www.data == null) return null;
            byte[] d = www.data;
            bool wav = d.Length > 44 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F';
            int bytesPerSecond = wav ? BitConverter.ToInt32(d, 28) : 0;
            return AudioClip.Create(Path.GetFileNameWithoutExtension(www.url), bytesPerSecond > 0 ? d.Length - 44 : 0, 1,
                bytesPerSecond > 0 ? bytesPerSecond : 1, true);
        }
    }
}
