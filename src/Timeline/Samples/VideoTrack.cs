/*
 * Defines a Timeline track bound to a VideoPlayer whose clips are VideoPlayableAssets; building
 * the mixer copies each clip's timing into its asset and returns the scheduling mixer behaviour.
 */
namespace Timeline.Samples;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Video;

[TrackColor(0.008f, 0.698f, 0.655f)]
[TrackClipType(typeof(VideoPlayableAsset))]
[TrackBindingType(typeof(VideoPlayer))]
[System.Serializable]
public class VideoTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // Get the In/Start time of the consecutive VideoClips to schedule their preparation and playback.
        foreach (var clip in GetClips())
        {
            var videoAsset = clip.asset as VideoPlayableAsset;

            if (videoAsset != null)
            {
                // clipIn is the offset into the video and start is the clip's position on the
                // timeline; clips whose asset is not a VideoPlayableAsset are skipped.
                videoAsset.clipInTime = clip.clipIn;
                videoAsset.startTime = clip.start;
            }
        }

        return ScriptPlayable<VideoSchedulerPlayableBehaviour>.Create(graph, inputCount);
    }
}
