// Stand-in of the Unity engine's RenderTexture: a texture that is only written by blits, copies and clears of pixels; nothing is rendered into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();
        private static RenderTexture _active;
        private bool _created;

        public RenderTexture(int width, int height, int depth) : this(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depth)) { }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
            Resize(desc.width, desc.height);
        }

        /// <summary>The render target; a texture made the target is created, as the engine creates it on first use.</summary>
        public static RenderTexture active
        {
            get => _active;
            set
            {
                _active = value;
                value?.Create();
            }
        }

        public RenderTextureDescriptor descriptor { get; }

        public bool Create() => _created = true;

        /// <summary>Created once written or made the target, until released.</summary>
        public bool IsCreated() => _created;

        public void Release() => _created = false;

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, 0));

        /// <summary>A released temporary texture of that size and format, cleared, else a new one.</summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            RenderTexture rt = Pool.Find(t => t.width == desc.width && t.height == desc.height && t.descriptor.colorFormat == desc.colorFormat);
            if (rt != null)
            {
                Pool.Remove(rt);
                rt.Fill(default);
                return rt;
            }
            rt = new RenderTexture(desc);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !Pool.Contains(temp)) Pool.Add(temp);
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            useMipMap = false;
            autoGenerateMips = true;
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Default = 7
    }
}
