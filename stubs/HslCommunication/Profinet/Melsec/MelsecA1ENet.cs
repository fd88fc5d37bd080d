// Stand-in for the HslCommunication package (see stubs/HslCommunication): the Mitsubishi A1E client.
using HslCommunication.Core;

namespace HslCommunication.Profinet.Melsec
{
    /// <summary>
    /// Mitsubishi A1E client on a stand-in PLC. Word devices D (decimal) and W (hexadecimal),
    /// little-endian: "D100" is byte 200 of area D; "D100.5" is bit 5 of D100 for bool access and
    /// D100 for any other access ("D100.22" and "D100.-2" too). Bit devices M (decimal) and X, Y,
    /// B (hexadecimal, "YC"): bool access only. Lengths count words. Text is raw bytes, ending
    /// at a zero byte.
    /// </summary>
    public class MelsecA1ENet : DeviceNet, IReadWriteNet
    {
        public MelsecA1ENet() : base(new Device(address => Location.ParseDevice(address, "DW", "MXYB", "WXYB"), bigEndian: false, wordBits: false, unit: 2), 0)
        {
        }

        public OperateResult<short> ReadInt16(string address) => device.ReadInt16(address);

        public OperateResult<float> ReadFloat(string address) => device.ReadFloat(address);

        /// <summary>Reads length words: 2 * length bytes.</summary>
        public OperateResult<byte[]> Read(string address, ushort length) => device.Read(address, length);

        /// <summary>Reads the text in length words.</summary>
        public OperateResult<string> ReadString(string address, ushort length) => device.ReadText(address, length);

        public OperateResult Write(string address, short value) => device.Write(address, value);

        /// <summary>Writes the text and a zero byte, padded to whole words.</summary>
        public OperateResult Write(string address, string value) => device.WriteText(address, value, -1);
    }
}
