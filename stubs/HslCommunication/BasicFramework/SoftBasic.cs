// Stand-in for the HslCommunication package (see stubs/HslCommunication): byte helpers.
namespace HslCommunication.BasicFramework
{
    public static class SoftBasic
    {
        /// <summary>Expands each byte into 8 bools, least significant bit first.</summary>
        public static bool[] ByteToBoolArray(byte[] bytes)
        {
            bool[] bits = new bool[bytes.Length * 8];
            for (int i = 0; i < bits.Length; i++)
            {
                bits[i] = (bytes[i / 8] & (1 << (i % 8))) != 0;
            }
            return bits;
        }
    }
}
