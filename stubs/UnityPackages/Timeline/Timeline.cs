// Stand-in for the Unity Timeline package: tracks holding their clips, and the track attributes; no timeline is evaluated.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineClip
    {
        public Object asset;
        public double start;
        public double clipIn;
        public double duration;
    }

    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => m_Clips;

        /// <summary>
        /// Unity's default builds a plain mixer playable with inputCount inputs, but this stub
        /// returns Playable.Null.
        /// </summary>
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) =>
            Playable.Null;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type)
        {
        }
    }
}
