// Stand-in of the engine maker's UnityEngine.Timeline TimelineAsset: a timeline that keeps its duration; no tracks are played.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        public double fixedDuration { get; set; }

        public override double duration => fixedDuration;
    }
}
