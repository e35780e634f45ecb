using System;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;

namespace Base.UI.VideoPlayback
{
    /// <summary>
    /// A reference to a video clip asset, loaded on demand.
    /// </summary>
    [Serializable]
    public class AssetReferenceVideoClip : AssetReferenceT<VideoClip>
    {
        public AssetReferenceVideoClip(string guid) : base(guid)
        {
        }
    }
}
