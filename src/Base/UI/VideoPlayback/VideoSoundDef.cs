using Base.Defs;
using UnityEngine;

namespace Base.UI.VideoPlayback
{
    /// <summary>
    /// The sound track of a video: the audio event that starts it and the one that stops it.
    /// </summary>
    [CreateAssetMenu(fileName = "VideoSoundDef", menuName = "Defs/UI/VideoSoundDef")]
    public class VideoSoundDef : BaseDef
    {
        public AK.Wwise.Event PlayEvent;
        public AK.Wwise.Event StopEvent;
    }
}
