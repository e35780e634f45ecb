// Stand-in of the Unity engine's Texture2D: holds its pixels in memory, so pixels and raw data that are set can be read back; nothing is uploaded to a GPU.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using Unity.Collections;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private static Texture2D _white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// mipChain and linear are ignored and no mip levels are kept, whereas Unity builds a mip
        /// chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; }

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
            // Coordinates out of range are always clamped here, while Unity clamps or repeats them
            // according to the texture's wrap mode.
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

        /// <summary>
        /// Data shorter than the texture fills only its start, and longer data is cut off, where
        /// Unity throws when too little data is given.
        /// </summary>
        public void LoadRawTextureData(byte[] data) => Array.Copy(data, Data, Math.Min(data.Length, Data.Length));

        public void LoadRawTextureData(NativeArray<byte> data) => LoadRawTextureData(data.ToArray());

        /// <summary>An 8-bit RGBA PNG of the pixels, top row first.</summary>
        public byte[] EncodeToPNG()
        {
            using MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(Data, y * width * 4, width * 4);
                }
            }
            using MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Copies the pixels of the source rectangle of the active render target to destX, destY; nothing is read without a target.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            // Without an active render target nothing is copied here, whereas Unity reads from the
            // screen.
            if (target == null) return;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= target.width || sy >= target.height || dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    Array.Copy(target.Data, (sy * target.width + sx) * 4, Data, (dy * width + dx) * 4, 4);
                }
            }
        }

        public void Apply() { }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
            output.Write(chunk);
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
        BC7 = 25
    }
}
