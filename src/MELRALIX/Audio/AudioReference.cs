using System;
using UnityEngine;

namespace MELRALIX.Audio
{
    /// <summary>
    /// A sound to play: one clip picked at random from a list, with a volume and a pitch range.
    /// Each Play spawns an AudioPlayer; an empty reference plays nothing and returns null.
    /// </summary>
    [Serializable]
    public class AudioReference
    {
        [SerializeField] private AudioClip[] _clips = Array.Empty<AudioClip>();
        [SerializeField] private float _volume = 1f;
        [SerializeField] private Vector2 _pitch = Vector2.one;
        [SerializeField] private float _spatialBlend = 1f;

        private AudioClip _lastClip;

        public bool IsValid => _clips != null && Array.Exists(_clips, clip => clip != null);

        /// <summary>
        /// Length of the last clip played, or of the first clip before any play.
        /// </summary>
        public float Duration
        {
            get
            {
                var clip = _lastClip != null ? _lastClip : (IsValid ? Array.Find(_clips, c => c != null) : null);
                return clip != null ? clip.length : 0f;
            }
        }

        public AudioPlayer Play(bool loop = false, float volume = 1f)
        {
            return Create(null, Vector3.zero, loop, volume, 0f);
        }

        public AudioPlayer Play(Vector3 position, bool loop = false, float volume = 1f)
        {
            return Create(null, position, loop, volume, _spatialBlend);
        }

        public AudioPlayer Play(Transform parent, bool loop = false)
        {
            if (parent == null)
                return Play(loop);

            return Create(parent, parent.position, loop, 1f, _spatialBlend);
        }

        private AudioPlayer Create(Transform parent, Vector3 position, bool loop, float volume, float spatialBlend)
        {
            if (!IsValid)
                return null;

            AudioClip clip;
            do
            {
                clip = _clips[UnityEngine.Random.Range(0, _clips.Length)];
            } while (clip == null);

            _lastClip = clip;

            var gameObject = new GameObject("AudioPlayer (" + clip.name + ")");
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.position = position;

            var player = gameObject.AddComponent<AudioPlayer>();
            float pitch = UnityEngine.Random.Range(_pitch.x, _pitch.y);
            player.Play(clip, _volume * volume, pitch, loop, spatialBlend);
            return player;
        }
    }
}
