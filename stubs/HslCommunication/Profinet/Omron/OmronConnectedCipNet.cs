// Stand-in for the HslCommunication package (see stubs/HslCommunication): the Omron CIP client.
using HslCommunication.Core;

namespace HslCommunication.Profinet.Omron
{
    /// <summary>
    /// Omron CIP client on a stand-in PLC. An address is a tag name; each tag is its own memory
    /// area from byte 0, little-endian. A bool is bit 0 of the tag (bool arrays are packed bits).
    /// Lengths count bytes. A string is a 2-byte length followed by its text.
    /// </summary>
    public class OmronConnectedCipNet
    {
        private readonly Device device = new Device(address => new Location((address ?? "").Trim(), 0, 0), bigEndian: false, wordBits: false, unit: 1);

        public string IpAddress { get; set; }

        public int Port { get; set; } = 44818;

        public int ConnectTimeOut { get; set; } = 10000;

        public OperateResult ConnectServer() => device.Open(IpAddress, Port, ConnectTimeOut);

        public OperateResult ConnectClose() => device.Close();

        public OperateResult<bool> ReadBool(string address) => device.ReadBool(address);

        public OperateResult<bool[]> ReadBool(string address, ushort length) => device.ReadBool(address, length);

        public OperateResult<ushort> ReadUInt16(string address) => device.ReadUInt16(address);

        public OperateResult<ushort[]> ReadUInt16(string address, ushort length) => device.ReadUInt16(address, length);

        public OperateResult<uint> ReadUInt32(string address) => device.ReadUInt32(address);

        public OperateResult<uint[]> ReadUInt32(string address, ushort length) => device.ReadUInt32(address, length);

        /// <summary>Reads length bytes.</summary>
        public OperateResult<byte[]> Read(string address, ushort length) => device.Read(address, length);

        /// <summary>Reads the string that Write(address, string) wrote.</summary>
        public OperateResult<string> ReadString(string address) => device.Try(() =>
        {
            Location a = device.ByteLocation(address);
            byte[] header = device.ReadBytes(a.Area, 0, 2);
            return Device.Decode(device.ReadBytes(a.Area, 2, header[0] | header[1] << 8));
        });

        public OperateResult Write(string address, bool value) => device.Write(address, value);

        public OperateResult Write(string address, bool[] values) => device.Write(address, values);

        public OperateResult Write(string address, byte[] values) => device.Write(address, values);

        public OperateResult Write(string address, ushort value) => device.Write(address, value);

        public OperateResult Write(string address, ushort[] values) => device.Write(address, values);

        public OperateResult Write(string address, uint value) => device.Write(address, value);

        public OperateResult Write(string address, int[] values) => device.Write(address, values);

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
