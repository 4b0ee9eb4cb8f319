namespace Timeline.Samples;

using System;
using UnityEngine.Playables;

public sealed class VideoSchedulerPlayableBehaviour : PlayableBehaviour
{
    /// <summary>
    /// A mixer that only prepares upcoming clips and doesn't blend anything itself.
    /// </summary>
    public override void PrepareFrame(Playable playable, FrameData info)
    {
        // Preparing a subsequent video takes an unspecified amount of time.
        // Use this mixer to keep track of how long any subsequent video clips need to prepare.
        double rootPlayableTime = playable.GetGraph().GetRootPlayable(0).GetTime();

        for (int i = 0; i < playable.GetInputCount(); ++i)
        {
            var playableInput = playable.GetInput(i);

            // Note: Only prepare VideoClips with a 0 weight as Tracks override each other.
            if (playableInput.GetPlayableType() != typeof(VideoPlayableBehaviour) || playable.GetInputWeight(i) > 0f)
            {
                continue;
            }

            var videoPlayable = (ScriptPlayable<VideoPlayableBehaviour>)playableInput;
            var videoPlayableBehaviour = videoPlayable.GetBehaviour();

            // Prepare this VideoClip near its start time (within the PreloadTime window)
            double endPreloadTime = Math.Max(0, videoPlayableBehaviour.preloadTime);
            double startTime = videoPlayableBehaviour.startTime;

            if ((rootPlayableTime > (startTime - endPreloadTime)) && (rootPlayableTime <= startTime))
            {
                videoPlayableBehaviour.PrepareVideo();
            }
        }
    }
}
