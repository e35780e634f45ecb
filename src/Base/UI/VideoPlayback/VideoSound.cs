using UnityEngine;

namespace Base.UI.VideoPlayback
{
    /// <summary>
    /// Plays the sound track of a video from this object, in step with the video player.
    /// </summary>
    public class VideoSound : MonoBehaviour
    {
        public VideoSoundDef SoundDef;

        private bool _playing;

        /// <summary>
        /// Stops a sound track still playing from an earlier video.
        /// </summary>
        public void Setup()
        {
            Stop();
        }

        public void Play()
        {
            if (SoundDef != null && SoundDef.PlayEvent != null && SoundDef.PlayEvent.IsValid())
            {
                SoundDef.PlayEvent.Post(gameObject);
                _playing = true;
            }
        }

        public void Stop()
        {
            if (!_playing)
            {
                return;
            }
            _playing = false;
            if (SoundDef != null && SoundDef.StopEvent != null && SoundDef.StopEvent.IsValid())
            {
                SoundDef.StopEvent.Post(gameObject);
            }
        }
    }
}
