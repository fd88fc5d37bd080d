// Stand-in for the HslCommunication package (see stubs/HslCommunication): what every vendor client shares.
namespace HslCommunication.Core
{
    /// <summary>
    /// The connection and the reads and writes that every vendor client offers, on its own address
    /// forms (the Device it is built with).
    /// </summary>
    public abstract class DeviceNet
    {
        private protected readonly Device device;

        private protected DeviceNet(Device device, int port)
        {
            this.device = device;
            Port = port;
        }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public int ConnectTimeOut { get; set; } = 10000;

        public OperateResult ConnectServer() => device.Open(IpAddress, Port, ConnectTimeOut);

        public OperateResult ConnectClose() => device.Close();

        public OperateResult<bool> ReadBool(string address) => device.ReadBool(address);

        public OperateResult<bool[]> ReadBool(string address, ushort length) => device.ReadBool(address, length);

        public OperateResult<ushort[]> ReadUInt16(string address, ushort length) => device.ReadUInt16(address, length);

        public OperateResult<uint> ReadUInt32(string address) => device.ReadUInt32(address);

        public OperateResult<uint[]> ReadUInt32(string address, ushort length) => device.ReadUInt32(address, length);

        public OperateResult Write(string address, bool value) => device.Write(address, value);

        public OperateResult Write(string address, bool[] values) => device.Write(address, values);

        public OperateResult Write(string address, byte[] values) => device.Write(address, values);

        public OperateResult Write(string address, ushort value) => device.Write(address, value);

        public OperateResult Write(string address, ushort[] values) => device.Write(address, values);

        public OperateResult Write(string address, uint value) => device.Write(address, value);

        public OperateResult Write(string address, int[] values) => device.Write(address, values);
    }
}
