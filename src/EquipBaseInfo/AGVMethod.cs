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
        /// 字符串按 ASCII 写成固定长度，不足补 0，超出截断
        /// </summary>
        public static void SetBytes(List<byte> bytes, string value, int length)
        {
            byte[] text = Encoding.ASCII.GetBytes(value ?? "");
            byte[] field = new byte[length];
            Array.Copy(text, field, Math.Min(text.Length, length));
            bytes.AddRange(field);
        }

        public static byte[] GetBytes(short value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}
