using System;
using System.Collections.Generic;
using System.Text;

namespace TORVOBEX.EquipBaseInfo
{
    /// <summary>
    /// 组装下发给 AGV PLC 的字节块（西门子字节序：高位在前）
    /// </summary>
    public static class AGVMethod
    {
        /// <summary>
        /// 字符串按西门子 String[length] 写入：最大长度、实际长度两字节头，ASCII 文本不足补 0，超出截断
        /// （AGV PLC 以 String 读取，TaskTarget 读回的任务号即此字段）
        /// </summary>
        public static void SetBytes(List<byte> bytes, string value, int length)
        {
            byte[] text = Encoding.ASCII.GetBytes(value ?? "");
            int count = Math.Min(text.Length, length);
            byte[] field = new byte[length + 2];
            field[0] = (byte)length;
            field[1] = (byte)count;
            Array.Copy(text, 0, field, 2, count);
            bytes.AddRange(field);
        }

        public static byte[] GetBytes(short value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}
