// Stand-in for the HslCommunication package (see stubs/HslCommunication): the reads and writes shared by the vendor clients.
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;

namespace HslCommunication.Core
{
    /// <summary>
    /// Typed reads and writes on a stand-in PLC, shared by the vendor clients. Each vendor gives its
    /// address parser and byte order. Every call returns a result: failures (bad address, not
    /// connected, refused by the PLC) give IsSuccess false with a Message, never an exception.
    /// </summary>
    internal sealed class Device
    {
        private readonly Link link = new Link();
        private readonly Func<string, Location> parse;
        private readonly bool bigEndian;
        private readonly bool wordBits;
        private readonly int unit;

        /// <param name="parse">vendor address parser; throws FormatException on a bad address</param>
        /// <param name="bigEndian">byte order of multi-byte values</param>
        /// <param name="wordBits">bits are numbered inside big-endian 16-bit words (bit 0 in the second byte) instead of byte by byte</param>
        /// <param name="unit">bytes per unit of the length of Read(address, length) and ReadString(address, length)</param>
        public Device(Func<string, Location> parse, bool bigEndian, bool wordBits, int unit)
        {
            this.parse = parse;
            this.bigEndian = bigEndian;
            this.wordBits = wordBits;
            this.unit = unit;
        }

        public OperateResult Open(string host, int port, int timeout) => link.Open(host, port, timeout);

        public OperateResult Close()
        {
            link.Close();
            return OperateResult.Success();
        }

        public OperateResult<T> Try<T>(Func<T> read)
        {
            try
            {
                return OperateResult.CreateSuccessResult(read());
            }
            catch (Exception ex)
            {
                return new OperateResult<T>(ex.Message);
            }
        }

        public OperateResult Do(Action write)
        {
            try
            {
                write();
                return OperateResult.Success();
            }
            catch (Exception ex)
            {
                return new OperateResult(ex.Message);
            }
        }

        public Location Parse(string address) => parse(address);

        /// <summary>Parses an address for byte or word access.</summary>
        public Location ByteLocation(string address)
        {
            Location a = parse(address);
            if (a.Offset < 0)
            {
                throw new FormatException("\"" + address + "\" is a bit address; it has no byte or word access");
            }
            return a;
        }

        public byte[] ReadBytes(string area, int offset, int count)
        {
            if (offset < 0)
            {
                throw new FormatException("Negative byte offset " + offset + " in " + area);
            }
            // This stub moves bytes as hex text inside "R" and "W" commands on its link, whereas
            // the HslCommunication clients speak each vendor's binary PLC protocol, such as S7, MC
            // or Modbus.
            return count == 0 ? new byte[0] : Convert.FromHexString(link.Send("R " + area + " " + offset + " " + count));
        }

        public void WriteBytes(string area, int offset, byte[] data)
        {
            if (offset < 0)
            {
                throw new FormatException("Negative byte offset " + offset + " in " + area);
            }
            if (data.Length > 0)
            {
                link.Send("W " + area + " " + offset + " " + Convert.ToHexString(data));
            }
        }

        // Bits

        public OperateResult<bool> ReadBool(string address) => Try(() => ReadBits(address, 1)[0]);

        public OperateResult<bool[]> ReadBool(string address, ushort length) => Try(() => ReadBits(address, length));

        public OperateResult Write(string address, bool value) => Write(address, new[] { value });

        public OperateResult Write(string address, bool[] values) => Do(() =>
        {
            Location a = BitLocation(address);
            for (int i = 0; i < values.Length; i++)
            {
                (int offset, int bit) = Locate(a.Bit + i);
                link.Send("B " + a.Area + " " + offset + " " + bit + " " + (values[i] ? 1 : 0));
            }
        });

        private bool[] ReadBits(string address, int count)
        {
            Location a = BitLocation(address);
            if (count == 0)
            {
                return new bool[0];
            }
            (int offset, int bit)[] places = Enumerable.Range(a.Bit, count).Select(Locate).ToArray();
            int first = places.Min(p => p.offset);
            byte[] data = ReadBytes(a.Area, first, places.Max(p => p.offset) - first + 1);
            return places.Select(p => (data[p.offset - first] & (1 << p.bit)) != 0).ToArray();
        }

        private Location BitLocation(string address)
        {
            Location a = parse(address);
            if (a.Bit < 0)
            {
                throw new FormatException("\"" + address + "\" has no bit access");
            }
            return a;
        }

        private (int offset, int bit) Locate(int bit)
        {
            return wordBits ? (bit / 16 * 2 + (bit % 16 < 8 ? 1 : 0), bit % 8) : (bit / 8, bit % 8);
        }

        // Bytes

        public OperateResult<byte> ReadByte(string address) => Try(() =>
        {
            Location a = ByteLocation(address);
            return ReadBytes(a.Area, a.Offset, 1)[0];
        });

        public OperateResult<byte[]> Read(string address, ushort length) => Try(() =>
        {
            Location a = ByteLocation(address);
            return ReadBytes(a.Area, a.Offset, length * unit);
        });

        public OperateResult Write(string address, byte value) => Write(address, new[] { value });

        public OperateResult Write(string address, byte[] values) => Do(() =>
        {
            Location a = ByteLocation(address);
            WriteBytes(a.Area, a.Offset, values);
        });

        // 16-bit words; an address with a bit field covers only those bits of its word

        public OperateResult<ushort> ReadUInt16(string address) => Try(() =>
        {
            Location a = ByteLocation(address);
            int mask = FieldMask(a);
            return (ushort)((ToUInt16(ReadBytes(a.Area, a.Offset, 2), 0) & mask) >> a.FieldLow);
        });

        public OperateResult<short> ReadInt16(string address)
        {
            OperateResult<ushort> read = ReadUInt16(address);
            return read.IsSuccess ? OperateResult.CreateSuccessResult((short)read.Content) : OperateResult.CreateFailedResult<short>(read);
        }

        public OperateResult Write(string address, short value) => Write(address, (ushort)value);

        public OperateResult Write(string address, ushort value) => Do(() =>
        {
            Location a = ByteLocation(address);
            int mask = FieldMask(a);
            int word = value;
            if (mask != 0xFFFF)
            {
                int old = ToUInt16(ReadBytes(a.Area, a.Offset, 2), 0);
                word = (old & ~mask) | ((value << a.FieldLow) & mask);
            }
            WriteBytes(a.Area, a.Offset, FromUInt16((ushort)word));
        });

        private static int FieldMask(Location a)
        {
            if (a.FieldLow < 0 || a.FieldHigh > 15 || a.FieldLow > a.FieldHigh)
            {
                throw new FormatException("Bad bit range " + a.FieldLow + "-" + a.FieldHigh + " of a 16-bit word");
            }
            return ((1 << (a.FieldHigh - a.FieldLow + 1)) - 1) << a.FieldLow;
        }

        // Arrays and 32-bit values

        public OperateResult<ushort[]> ReadUInt16(string address, ushort length) => Try(() =>
        {
            Location a = ByteLocation(address);
            byte[] data = ReadBytes(a.Area, a.Offset, length * 2);
            return Enumerable.Range(0, length).Select(i => ToUInt16(data, i * 2)).ToArray();
        });

        public OperateResult<uint> ReadUInt32(string address) => Try(() =>
        {
            Location a = ByteLocation(address);
            return ToUInt32(ReadBytes(a.Area, a.Offset, 4), 0);
        });

        public OperateResult<uint[]> ReadUInt32(string address, ushort length) => Try(() =>
        {
            Location a = ByteLocation(address);
            byte[] data = ReadBytes(a.Area, a.Offset, length * 4);
            return Enumerable.Range(0, length).Select(i => ToUInt32(data, i * 4)).ToArray();
        });

        public OperateResult<float> ReadFloat(string address) => Try(() =>
        {
            Location a = ByteLocation(address);
            return BitConverter.UInt32BitsToSingle(ToUInt32(ReadBytes(a.Area, a.Offset, 4), 0));
        });

        public OperateResult Write(string address, uint value) => Write(address, FromUInt32(value));

        public OperateResult Write(string address, ushort[] values) => Do(() =>
        {
            Location a = ByteLocation(address);
            WriteBytes(a.Area, a.Offset, values.SelectMany(FromUInt16).ToArray());
        });

        public OperateResult Write(string address, int[] values) => Do(() =>
        {
            Location a = ByteLocation(address);
            WriteBytes(a.Area, a.Offset, values.SelectMany(v => FromUInt32((uint)v)).ToArray());
        });

        // Text: UTF-8, ending at the first zero byte

        /// <summary>Reads length units of text at address.</summary>
        public OperateResult<string> ReadText(string address, ushort length) => Try(() =>
        {
            Location a = ByteLocation(address);
            return Decode(ReadBytes(a.Area, a.Offset, length * unit));
        });

        /// <summary>
        /// Writes text at address: with a length, exactly that many units (cut or padded with zero
        /// bytes); without one (-1), the text and a zero byte, padded to whole units.
        /// </summary>
        public OperateResult WriteText(string address, string value, int length) => Do(() =>
        {
            Location a = ByteLocation(address);
            byte[] text = Encode(value);
            int size = length >= 0 ? length * unit : (text.Length / unit + 1) * unit;
            byte[] data = new byte[size];
            Array.Copy(text, data, Math.Min(text.Length, size));
            WriteBytes(a.Area, a.Offset, data);
        });


        public static string Decode(byte[] data)
        {
            int end = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, end < 0 ? data.Length : end);
        }

        public static byte[] Encode(string text) => Encoding.UTF8.GetBytes(text);

        private ushort ToUInt16(byte[] data, int index)
        {
            ReadOnlySpan<byte> span = data.AsSpan(index, 2);
            return bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(span) : BinaryPrimitives.ReadUInt16LittleEndian(span);
        }

        private uint ToUInt32(byte[] data, int index)
        {
            ReadOnlySpan<byte> span = data.AsSpan(index, 4);
            return bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(span) : BinaryPrimitives.ReadUInt32LittleEndian(span);
        }

        private byte[] FromUInt16(ushort value)
        {
            byte[] data = new byte[2];
            if (bigEndian)
            {
                BinaryPrimitives.WriteUInt16BigEndian(data, value);
            }
            else
            {
                BinaryPrimitives.WriteUInt16LittleEndian(data, value);
            }
            return data;
        }

        private byte[] FromUInt32(uint value)
        {
            byte[] data = new byte[4];
            if (bigEndian)
            {
                BinaryPrimitives.WriteUInt32BigEndian(data, value);
            }
            else
            {
                BinaryPrimitives.WriteUInt32LittleEndian(data, value);
            }
            return data;
        }
    }
}
