// Stand-in of the Unity engine's Texture: a plain asset that keeps its size, sampling settings and its pixels in memory (four bytes to a pixel); nothing is drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        private int _width;
        private int _height;
        private byte[] _data;

        public virtual int width => _width;
        public virtual int height => _height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public virtual bool isReadable => true;

        /// <summary>The pixels, row by row from the bottom, RGBA, one byte a channel.</summary>
        internal byte[] Data => _data ??= new byte[Math.Max(0, _width * _height * 4)];

        internal void Resize(int newWidth, int newHeight)
        {
            _width = newWidth;
            _height = newHeight;
            _data = null;
        }

        /// <summary>Copies the pixels of another texture, scaled to this one's size by nearest sampling.</summary>
        internal void CopyPixelsFrom(Texture source)
        {
            byte[] src = source.Data, dst = Data;
            if (source.width == width && source.height == height)
            {
                Array.Copy(src, dst, Math.Min(src.Length, dst.Length));
                return;
            }
            if (source.width <= 0 || source.height <= 0) return;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Array.Copy(src, (y * source.height / height * source.width + x * source.width / width) * 4, dst, (y * width + x) * 4, 4);
                }
            }
        }

        internal void Fill(Color color)
        {
            byte[] data = Data;
            for (int i = 0; i < data.Length; i += 4)
            {
                data[i] = ToByte(color.r);
                data[i + 1] = ToByte(color.g);
                data[i + 2] = ToByte(color.b);
                data[i + 3] = ToByte(color.a);
            }
        }

        internal static byte ToByte(float v) => (byte)Math.Clamp((int)Math.Round(v * 255f), 0, 255);
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }
}
