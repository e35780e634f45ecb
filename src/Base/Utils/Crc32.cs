/*
 * Computes CRC-32 one byte at a time using a 256-entry table built once when the type is
 * initialized. Extra overloads hash strings as UTF-8 and hash ints, floats, vectors and bounds as
 * their raw bytes. Start a chain with 0. Because the running value is inverted on entry and exit,
 * Compute(Compute(0, a), b) equals Compute(0, a followed by b).
 */
using System;
using System.Text;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// The CRC-32 checksum (the IEEE polynomial, as in zip files), chained: each Compute continues
    /// from the checksum it is given.
    /// </summary>
    public static class Crc32
    {
        private static readonly uint[] _table = CreateTable();

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                // Each entry is its byte value pushed through eight shift-and-divide steps, so the
                // main loop can handle a whole byte at once.
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public static uint Compute(uint crc, byte[] data)
        {
            uint c = ~crc;
            foreach (byte b in data)
            {
                c = _table[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            return ~c;
        }

        public static uint Compute(uint crc, string text)
        {
            // A null string hashes the same as an empty one.
            return Compute(crc, Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static uint Compute(uint crc, int value)
        {
            // BitConverter gives bytes in the machine's byte order, so results are comparable only
            // between machines that share that order.
            return Compute(crc, BitConverter.GetBytes(value));
        }

        public static uint Compute(uint crc, float value)
        {
            return Compute(crc, BitConverter.GetBytes(value));
        }

        public static uint Compute(uint crc, Vector3 value)
        {
            return Compute(Compute(Compute(crc, value.x), value.y), value.z);
        }

        public static uint Compute(uint crc, Bounds bounds)
        {
            return Compute(Compute(crc, bounds.center), bounds.size);
        }
    }
}
