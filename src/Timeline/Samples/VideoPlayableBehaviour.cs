namespace Timeline.Samples;

using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;

public sealed class VideoPlayableBehaviour : PlayableBehaviour
{
    public VideoPlayer videoPlayer;
    public double preloadTime;
    public double clipInTime;
    public double startTime;

    bool preparing;
    public VideoClip clip = null;

    public void PrepareVideo()
    {
        if (videoPlayer == null || videoPlayer.isPrepared || preparing)
        {
            return;
        }

        // Preparing at zero alpha keeps the preloaded frame hidden until PrepareFrame applies the
        // blend weight.
        videoPlayer.targetCameraAlpha = 0f;
        // Seeking to the clip-in point makes the prepared frame the first one the clip shows.
        videoPlayer.time = clipInTime;
        videoPlayer.Prepare();
        // Set after Prepare so repeated scheduler calls in the preload window don't prepare twice.
        preparing = true;
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        if (videoPlayer == null || videoPlayer.clip == null)
        {
            return;
        }

        // Since preloading and the start time are configurable, make sure the VideoPlayer is still being scheduled to play before toggling to external time.
        var isVideoScheduled = (info.evaluationType == FrameData.EvaluationType.Playback);

        // Make sure to stop updating the video if it's stopped looping and ended.
        if (!videoPlayer.isLooping && (playable.GetTime() >= videoPlayer.clip.length))
        {
            isVideoScheduled = false;
        }

        if (isVideoScheduled)
        {
            // The external time settings enables the Video clip to be scheduled to play in the future.
            // This is important to support PlayableDirector pauses and negative speeds.
            videoPlayer.timeReference = VideoTimeReference.ExternalTime;
            if (!videoPlayer.isPlaying)
            {
                videoPlayer.Play();
            }

            // Playable time is scaled by speed, e.g. 4 s at speed 2 gives 2 s. Speed is clamped
            // above zero in OnBehaviourPlay.
            videoPlayer.externalReferenceTime = (playable.GetTime() / videoPlayer.playbackSpeed);
        }
        else
        {
            // Outside playback, such as scrubbing, the player pauses and seeks instead of being
            // driven by external time.
            videoPlayer.timeReference = VideoTimeReference.Freerun;
            if (!videoPlayer.isPaused)
            {
                videoPlayer.Pause();
            }

            // Sync the time of the video.
            SyncVideoToPlayable(playable);
        }

        // Convert the blend weights to alpha values since Timeline lets users blend Tracks on top of each other.
        videoPlayer.targetCameraAlpha = info.effectiveWeight;

        if (videoPlayer.audioOutputMode == VideoAudioOutputMode.Direct)
        {
            for (ushort i = 0; i < videoPlayer.clip.audioTrackCount; ++i)
            {
                videoPlayer.SetDirectAudioVolume(i, info.effectiveWeight);
            }
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // The player always comes from the track binding and overwrites any assigned value.
        videoPlayer = info.output.GetUserData() as VideoPlayer;

        if (videoPlayer == null)
        {
            return;
        }

        videoPlayer.clip = clip;

        SyncVideoToPlayable(playable);

        // The VideoClip could be playing with an speed that later PrepareFrame notifications will update.
        // We need to set it here because of the toggling between freerun and external time.
        // Prevents a divide by zero with `externalReferenceTime`. EPSILON didn't seem to pass the FloatComparer used in VideoPlaybackHierarchies.
        videoPlayer.playbackSpeed = Mathf.Clamp(info.effectiveSpeed, .1f, 10f);

        // Always play the in the next frame once we're synchronized.
        videoPlayer.Play();
        // Cleared so a later PrepareVideo call can prepare this clip again.
        preparing = false;
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (videoPlayer == null)
        {
            return;
        }

        preparing = false;

        // At zero weight the player stops. Otherwise it pauses and keeps its current frame.
        if (info.effectiveWeight <= 0f)
        {
            videoPlayer.Stop();
            return;
        }

        videoPlayer.Pause();
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        // Stop the video if the Playable is destroyed
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
        }
    }

    void SyncVideoToPlayable(Playable playable)
    {
        if (videoPlayer == null || videoPlayer.clip == null)
        {
            return;
        }

        // Restart the video if it is meant to loop
        if (videoPlayer.isLooping)
        {
            // A looping clip wraps around, e.g. time 12.5 s with a 5 s clip gives 2.5 s.
            videoPlayer.time = playable.GetTime() % videoPlayer.clip.length;
        }
        else
        {
            // Otherwise cap its length at the end.
            videoPlayer.time = Math.Min(playable.GetTime(), videoPlayer.clip.length);
        }
    }
}
