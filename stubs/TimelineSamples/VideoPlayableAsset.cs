// Stand-in for the Timeline video sample's VideoPlayableAsset: a clip asset that keeps the timing its track copies onto it.
using UnityEngine.Playables;

namespace Timeline.Samples
{
    public class VideoPlayableAsset : PlayableAsset
    {
        public double clipInTime;
        public double startTime;
    }
}
