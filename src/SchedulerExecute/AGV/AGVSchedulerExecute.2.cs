using System.Linq;

namespace TORVOBEX.SchedulerExecute.AGV
{
    public partial class AGVSchedulerExecute
    {

        /// <summary>
        /// 截取最后8位之前的内容返回
        /// </summary>
        /// <param name="ReadByte"></param>
        /// <returns></returns>
        public static byte[] SpiltnotByte_0(byte[] ReadByte)
        {
            // Output is always eight bytes; only the first length-8 slots are filled, so inputs of
            // eight bytes or fewer give all zeros, and inputs longer than sixteen bytes overrun
            // it.
            byte[] WriteByte = new byte[8];
            for (int i = 1; i <= (ReadByte.Count() - 8); i++)
            {
                WriteByte[i - 1] = ReadByte[i - 1];
            }
            return WriteByte;
        }
        /// <summary>
        /// 截取8位之后的内容返回
        /// </summary>
        /// <param name="ReadByte"></param>
        /// <returns></returns>
        public static byte[] SpiltnotByte_8(byte[] ReadByte)
        {
            // Bytes from index 8 on fill the buffer from slot 0; a 12-byte input leaves slots 4 to
            // 7 zero.
            byte[] WriteByte = new byte[8];
            for (int i = 8; i < ReadByte.Count(); i++)
            {
                WriteByte[i - 8] = ReadByte[i];
            }
            return WriteByte;
        }
        /// <summary>
        /// 拆分第一个字符为第二个字符，返回拆分后的内容
        /// </summary>
        /// <param name="ReadByte"></param>
        /// <returns></returns>
        public static byte[] SpiltByte_0(byte[] ReadByte)
        {
            // The lower byte (bits 0-7) of the first word read; a word comes back high byte first.
            // One byte is returned, so the write that follows fills exactly one DB byte.
            return new[] { ReadByte[1] };
        }

        /// <summary>
        /// 拆分第9个字符为第10个字符，返回拆分后的内容
        /// </summary>
        /// <param name="ReadByte"></param>
        /// <returns></returns>
        public static byte[] SpiltByte_8(byte[] ReadByte)
        {
            // The upper byte (bits 8-15) of the first word read, as one byte.
            return new[] { ReadByte[0] };
        }
    }
}
