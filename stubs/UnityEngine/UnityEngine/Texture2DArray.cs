// Stand-in of the Unity engine's Texture2DArray: a plain texture asset of several equal-sized layers.
namespace UnityEngine
{
    public sealed class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; }
        public TextureFormat format { get; }
    }
}
