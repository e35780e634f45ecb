// Stand-in of the Unity engine's RenderTexture: a texture that is only written by blits and copies of other textures' pixels; nothing is rendered into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();
        private bool _created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(new RenderTextureDescriptor(width, height, format, depth)) { }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
        }

        public static RenderTexture active { get; set; }

        public RenderTextureDescriptor descriptor
        {
            get => new RenderTextureDescriptor(width, height, format, depth) { useMipMap = useMipMap, autoGenerateMips = autoGenerateMips, msaaSamples = antiAliasing, sRGB = sRGB, enableRandomWrite = enableRandomWrite };
            private set
            {
                Resize(value.width, value.height);
                format = value.colorFormat;
                depth = value.depthBufferBits;
                useMipMap = value.useMipMap;
                autoGenerateMips = value.autoGenerateMips;
                antiAliasing = value.msaaSamples;
                sRGB = value.sRGB;
                enableRandomWrite = value.enableRandomWrite;
            }
        }

        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public bool sRGB { get; private set; }
        public bool enableRandomWrite { get; set; }

        public bool Create() => _created = true;

        /// <summary>Counts as created once made, written or activated, until released.</summary>
        public bool IsCreated() => _created;

        public void Release() => _created = false;

        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            return GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer));
        }

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            RenderTexture rt = Pool.Find(t => t != null && t.width == desc.width && t.height == desc.height && t.format == desc.colorFormat);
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
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            useMipMap = false;
            autoGenerateMips = true;
            sRGB = false;
            enableRandomWrite = false;
        }

        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool sRGB { get; set; }
        public bool enableRandomWrite { get; set; }
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Depth,
        ARGBHalf,
        Shadowmap,
        RGB565,
        ARGB4444,
        ARGB1555,
        Default,
        ARGB2101010,
        DefaultHDR,
        ARGBFloat,
        RGFloat,
        RGHalf,
        RFloat,
        RHalf,
        R8
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }
}
