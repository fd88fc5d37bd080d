// Stand-in for the HslCommunication package (see stubs/HslCommunication): the Omron CIP client.
using HslCommunication.Core;

namespace HslCommunication.Profinet.Omron
{
    /// <summary>
    /// Omron CIP client on a stand-in PLC. An address is a tag name; each tag is its own memory
    /// area from byte 0, little-endian. A bool is bit 0 of the tag (bool arrays are packed bits).
    /// Lengths count bytes. A string is a 2-byte length followed by its text.
    /// </summary>
    public class OmronConnectedCipNet : DeviceNet
    {
        public OmronConnectedCipNet() : base(new Device(address => new Location((address ?? "").Trim(), 0, 0), bigEndian: false, wordBits: false, unit: 1), 44818)
        {
        }

        public OperateResult<ushort> ReadUInt16(string address) => device.ReadUInt16(address);

        /// <summary>Reads length bytes.</summary>
        public OperateResult<byte[]> Read(string address, ushort length) => device.Read(address, length);

        /// <summary>Reads the string that Write(address, string) wrote.</summary>
        public OperateResult<string> ReadString(string address) => device.Try(() =>
        {
            Location a = device.ByteLocation(address);
            byte[] header = device.ReadBytes(a.Area, 0, 2);
            return Device.Decode(device.ReadBytes(a.Area, 2, header[0] | header[1] << 8));
        });

        /// <summary>Writes the 2-byte length of the text, then the text.</summary>
        public OperateResult Write(string address, string value) => device.Do(() =>
        {
            Location a = device.ByteLocation(address);
            byte[] text = Device.Encode(value);
            byte[] data = new byte[text.Length + 2];
            data[0] = (byte)text.Length;
            data[1] = (byte)(text.Length >> 8);
            text.CopyTo(data, 2);
            device.WriteBytes(a.Area, 0, data);
        });
    }
}
