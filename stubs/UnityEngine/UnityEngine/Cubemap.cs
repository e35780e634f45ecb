// Stand-in of the Unity engine's Cubemap: a plain six-faced texture asset.
namespace UnityEngine
{
    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            Resize(width, width);
            this.format = format;
        }

        public TextureFormat format { get; }
    }
}
