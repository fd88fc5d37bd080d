// Stand-in for the HslCommunication package (see stubs/HslCommunication): the logger type.
namespace HslCommunication.LogNet
{
    /// <summary>Logger of the PLC library. The program only declares properties of this type.</summary>
    public interface ILogNet
    {
    }
}
