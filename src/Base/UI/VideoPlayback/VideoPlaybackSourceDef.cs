/*
 * Asset describing one cutscene: the addressable clip, its sound and subtitle sources, whether
 * player input may skip it, and render settings, several of which VideoPlaybackController copies
 * onto the VideoPlayer during warm-up. StartWarmUp begins loading the clip ahead of time, and
 * ValidateObject reports a clip reference whose runtime key is invalid.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.Utils.Dbg;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;

namespace Base.UI.VideoPlayback
{
    using PhoenixPoint.Common.UI;

    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), SerializeMembersByDefault = SerializeMembersType.SerializeMarked)]
    [CreateAssetMenu(fileName = "VideoPlaybackSourceDef ", menuName = "Defs/UI/VideoPlaybackSourceDef ")]
    public class VideoPlaybackSourceDef : BaseDef
    {
        [Header("Sources")]
        public AssetReferenceVideoClip VideoClipSource;
        public VideoSoundDef AudioSource;
        public TextAsset Subtitles;

        [Header("Interactions")]
        public bool PlayVideoOnAwake;
        public bool SkipOnPlayerInput;

        [Header("Render options")]
        public bool IsLooping;
        /// <summary>
        /// Copied directly to VideoPlayer.playbackSpeed, where 1 is normal speed.
        /// </summary>
        public float PlaybackSpeed = 1.0f;
        public float FramesToSkip = 0f;
        public VideoRenderMode RenderSource = VideoRenderMode.RenderTexture;
        public VideoAspectRatio AspectRatio = VideoAspectRatio.FitHorizontally;

        public void StartWarmUp()
        {
            if (this.VideoClipSource.RuntimeKeyIsValid())
            {
                // The load handle is not kept here; the loaded clip is reached later through
                // VideoClipSource.Asset.
                this.VideoClipSource.LoadAssetAsync();
                return;
            }

            UnityEngine.Debug.LogError(name + " is trying to play a video without a proper video asset ref.", this);
        }

        public override void ValidateObject()
        {
            base.ValidateObject();
            if (!this.VideoClipSource.RuntimeKeyIsValid())
            {
                Diag.LogError(name + " has invalid key for video clip source.", this);
            }
        }
    }
}
