// Stand-in for the HslCommunication package (see stubs/HslCommunication): the Siemens S7 client.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using HslCommunication.Core;

namespace HslCommunication.Profinet.Siemens
{
    public enum SiemensPLCS
    {
        S1200
    }

    /// <summary>
    /// Siemens S7 client on a stand-in PLC. Addresses: "DB1002.192" (data block DB1002, byte 192),
    /// "DB1002.192.3" (bit 3 of that byte), "M10", "M10.3", "I0.1", "Q2.0". Words are big-endian.
    /// A string is an S7 string: [max length][length][bytes], its header at its address and its text
    /// 2 bytes later.
    /// </summary>
    public class SiemensS7Net : DeviceNet
    {
        private static readonly Regex Pattern = new Regex(@"^(?:(DB\d+)\.|([MIQ]))(\d+)(?:\.(\d*))?$", RegexOptions.IgnoreCase);

        public SiemensS7Net(SiemensPLCS siemens) : base(new Device(Parse, bigEndian: true, wordBits: false, unit: 1), 102)
        {
        }

        public byte Rack { get; set; }

        public byte Slot { get; set; }

        /// <summary>Success when the PLC at IpAddress:Port accepts a TCP connection.</summary>
        public IPStatus IpAddressPing() => Link.CanConnect(IpAddress, Port, ConnectTimeOut) ? IPStatus.Success : IPStatus.DestinationUnreachable;

        public OperateResult<byte> ReadByte(string address) => device.ReadByte(address);

        public OperateResult<ushort> ReadUInt16(string address) => device.ReadUInt16(address);

        /// <summary>Reads length bytes.</summary>
        public OperateResult<byte[]> Read(string address, ushort length) => device.Read(address, length);

        /// <summary>Reads Length bytes from byte AddressStart / 8 of each item, one after another.</summary>
        public OperateResult<byte[]> Read(S7AddressData[] items) => device.Try(() =>
            items.SelectMany(item => device.ReadBytes(item.Area, item.AddressStart / 8, item.Length)).ToArray());

        /// <summary>Reads the text of the S7 string whose header is at address.</summary>
        public OperateResult<string> ReadString(string address) => ReadString(address, 0);

        /// <summary>Length 0: reads the S7 string whose header is at address. Otherwise reads length bytes of text.</summary>
        public OperateResult<string> ReadString(string address, ushort length) => device.Try(() =>
        {
            Location a = device.ByteLocation(address);
            if (length > 0)
            {
                return Device.Decode(device.ReadBytes(a.Area, a.Offset, length));
            }
            byte[] header = device.ReadBytes(a.Area, a.Offset, 2);
            return Device.Decode(device.ReadBytes(a.Area, a.Offset + 2, header[1]));
        });

        public OperateResult Write(string address, byte value) => device.Write(address, value);

        /// <summary>Writes an S7 string (max length 254) with its header at address and its text 2 bytes later.</summary>
        public OperateResult Write(string address, string value) => device.Do(() =>
        {
            Location a = device.ByteLocation(address);
            byte[] text = Device.Encode(value).Take(254).ToArray();
            device.WriteBytes(a.Area, a.Offset, new byte[] { 254, (byte)text.Length }.Concat(text).ToArray());
        });

        internal static Location Parse(string address)
        {
            Match m = Pattern.Match((address ?? "").Trim());
            int bit = m.Success && m.Groups[4].Value.Length > 0 ? int.Parse(m.Groups[4].Value) : 0;
            if (!m.Success || bit > 7)
            {
                throw new FormatException("Not a Siemens address: \"" + address + "\" (DB1.10, DB1.10.3, M10, M10.3, I0.1, Q2.0)");
            }
            int offset = int.Parse(m.Groups[3].Value);
            return new Location(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, offset, offset * 8 + bit);
        }
    }

    /// <summary>A parsed S7 address: AddressStart in bits (byte * 8 + bit), Length in bytes.</summary>
    public class S7AddressData
    {
        internal string Area { get; set; }

        public int AddressStart { get; set; }

        public ushort Length { get; set; }

        public static OperateResult<S7AddressData> ParseFrom(string address)
        {
            try
            {
                Location a = SiemensS7Net.Parse(address);
                return OperateResult.CreateSuccessResult(new S7AddressData { Area = a.Area, AddressStart = a.Bit, Length = 1 });
            }
            catch (Exception ex)
            {
                return new OperateResult<S7AddressData>(ex.Message);
            }
        }
    }
}
