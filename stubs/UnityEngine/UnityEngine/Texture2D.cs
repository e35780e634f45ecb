// Stand-in of the Unity engine's Texture2D: holds its pixels in memory, so pixels and raw data that are set can be read back; nothing is uploaded to a GPU.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private static Texture2D _white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4);
                    _white.Fill(Color.white);
                }
                return _white;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return default;
            int i = (Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)) * 4;
            byte[] d = Data;
            return new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            int i = (y * width + x) * 4;
            byte[] d = Data;
            d[i] = ToByte(color.r);
            d[i + 1] = ToByte(color.g);
            d[i + 2] = ToByte(color.b);
            d[i + 3] = ToByte(color.a);
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[width * height];
            for (int i = 0; i < result.Length; i++) result[i] = GetPixel(i % width, i / width);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length && i < width * height; i++) SetPixel(i % width, i / width, colors[i]);
        }

        public bool Reinitialize(int width, int height)
        {
            Resize(width, height);
            return true;
        }

        public void LoadRawTextureData(byte[] data) => Array.Copy(data, Data, Math.Min(data.Length, Data.Length));

        public void LoadRawTextureData(NativeArray<byte> data) => LoadRawTextureData(data.ToArray());

        public byte[] GetRawTextureData() => (byte[])Data.Clone();

        /// <summary>No image encoder stands in: gives the raw RGBA bytes.</summary>
        public byte[] EncodeToPNG() => GetRawTextureData();

        /// <summary>No image decoder stands in: takes raw RGBA bytes of the texture's size.</summary>
        public bool LoadImage(byte[] data)
        {
            LoadRawTextureData(data);
            return true;
        }

        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Reads from the active render texture; nothing else is ever drawn, so without one the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            if (RenderTexture.active != null) CopyPixelsFrom(RenderTexture.active);
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12,
        RGBAHalf = 17,
        RGBAFloat = 20,
        BC7 = 25
    }
}
