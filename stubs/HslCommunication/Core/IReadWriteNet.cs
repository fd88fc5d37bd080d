// Stand-in for the HslCommunication package (see stubs/HslCommunication): the device interface.
namespace HslCommunication.Core
{
    /// <summary>The reads and writes that the program makes through a device interface.</summary>
    public interface IReadWriteNet
    {
        OperateResult<bool> ReadBool(string address);

        OperateResult<short> ReadInt16(string address);

        OperateResult Write(string address, bool value);

        OperateResult Write(string address, short value);
    }
}
