// Stand-in PLC (see README.md): the memory of one device.
using System;
using System.Collections.Generic;

namespace PlcDevice
{
    /// <summary>
    /// The memory of one stand-in PLC: named areas (case-insensitive) of bytes, each all zero at
    /// start and growing as it is written. Reading past the written end gives zeros.
    /// </summary>
    public sealed class PlcMemory
    {
        /// <summary>The highest byte offset + 1 that an area can reach.</summary>
        public const int MaxAreaSize = 1 << 20;

        private readonly Dictionary<string, byte[]> areas = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public byte[] Read(string area, int offset, int count)
        {
            Check(offset, count);
            lock (areas)
            {
                byte[] result = new byte[count];
                if (areas.TryGetValue(area, out byte[] bytes) && offset < bytes.Length)
                {
                    Array.Copy(bytes, offset, result, 0, Math.Min(count, bytes.Length - offset));
                }
                return result;
            }
        }

        public void Write(string area, int offset, byte[] data)
        {
            Check(offset, data.Length);
            lock (areas)
            {
                Array.Copy(data, 0, Grow(area, offset + data.Length), offset, data.Length);
            }
        }

        /// <summary>Sets or clears one bit (0 = least significant) of a byte.</summary>
        public void WriteBit(string area, int offset, int bit, bool value)
        {
            Check(offset, 1);
            if (bit < 0 || bit > 7)
            {
                throw new ArgumentException("bit must be 0-7");
            }
            lock (areas)
            {
                byte[] bytes = Grow(area, offset + 1);
                bytes[offset] = (byte)(value ? bytes[offset] | (1 << bit) : bytes[offset] & ~(1 << bit));
            }
        }

        public bool ReadBit(string area, int offset, int bit) => (Read(area, offset, 1)[0] & (1 << bit)) != 0;

        private byte[] Grow(string area, int size)
        {
            areas.TryGetValue(area, out byte[] bytes);
            if (bytes == null || bytes.Length < size)
            {
                Array.Resize(ref bytes, Math.Max(size, bytes == null ? 0 : Math.Min(MaxAreaSize, bytes.Length * 2)));
                areas[area] = bytes;
            }
            return bytes;
        }

        private static void Check(int offset, int count)
        {
            if (offset < 0 || count < 0 || (long)offset + count > MaxAreaSize)
            {
                throw new ArgumentException("offset and count must lie within 0-" + MaxAreaSize);
            }
        }
    }
}
