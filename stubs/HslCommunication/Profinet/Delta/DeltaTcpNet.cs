// Stand-in for the HslCommunication package (see stubs/HslCommunication): the Delta client.
using HslCommunication.Core;

namespace HslCommunication.Profinet.Delta
{
    public enum DeltaSeries
    {
        AS
    }

    /// <summary>
    /// Delta client on a stand-in PLC. Word device D, little-endian: "D100" is byte 200 of area D;
    /// "D100.5" is bit 5 of D100 for bool access and D100 for any other access. Bit device M:
    /// bool access only. Lengths count words. Text is raw bytes, ending at a zero byte.
    /// </summary>
    public class DeltaTcpNet : DeviceNet
    {
        public DeltaTcpNet() : base(new Device(address => Location.ParseDevice(address, "D", "M", ""), bigEndian: false, wordBits: false, unit: 2), 502)
        {
        }

        public DeltaSeries Series { get; set; }

        public OperateResult<ushort> ReadUInt16(string address) => device.ReadUInt16(address);

        /// <summary>Reads length words: 2 * length bytes.</summary>
        public OperateResult<byte[]> Read(string address, ushort length) => device.Read(address, length);

        /// <summary>Reads the text in length words.</summary>
        public OperateResult<string> ReadString(string address, ushort length) => device.ReadText(address, length);

        /// <summary>Writes the text and a zero byte, padded to whole words.</summary>
        public OperateResult Write(string address, string value) => device.WriteText(address, value, -1);
    }
}
