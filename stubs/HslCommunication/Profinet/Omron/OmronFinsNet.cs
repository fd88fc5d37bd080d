// Stand-in for the HslCommunication package (see stubs/HslCommunication): the Omron FINS client.
using System;
using System.Text.RegularExpressions;
using HslCommunication.Core;

namespace HslCommunication.Profinet.Omron
{
    /// <summary>
    /// Omron FINS client on a stand-in PLC. Word areas D, H, W, C, A: "D18050" is word 18050 (byte
    /// 36100), big-endian. "D18096.15" or "H396.01" is a bit of the word (bit 0 is the low bit).
    /// For 16-bit reads and writes a bit suffix picks part of the word: "D18097.8" is bits 8-15,
    /// "H497.00-07" bits 0-7, "H497.08-15" bits 8-15; "D100.0" is the whole word. Other access
    /// ignores the suffix. Lengths count words. Text is raw bytes, ending at a zero byte.
    /// </summary>
    public class OmronFinsNet : DeviceNet
    {
        private static readonly Regex Pattern = new Regex(@"^([DHWCA])(\d+)(?:\.(\d*)(?:-(\d+))?)?$", RegexOptions.IgnoreCase);
        public OmronFinsNet() : base(new Device(Parse, bigEndian: true, wordBits: true, unit: 2), 9600)
        {
        }

        public byte DA2 { get; set; }

        public OperateResult<ushort> ReadUInt16(string address) => device.ReadUInt16(address);

        /// <summary>Reads length words: 2 * length bytes.</summary>
        public OperateResult<byte[]> Read(string address, ushort length) => device.Read(address, length);

        /// <summary>Reads the text in length words.</summary>
        public OperateResult<string> ReadString(string address, ushort length) => device.ReadText(address, length);

        public OperateResult Write(string address, short value) => device.Write(address, value);

        /// <summary>Writes the text and a zero byte, padded to whole words.</summary>
        public OperateResult Write(string address, string value) => device.WriteText(address, value, -1);

        /// <summary>Writes the text into exactly length words, cut or padded with zero bytes.</summary>
        public OperateResult Write(string address, string value, int length) => device.WriteText(address, value, length);

        private static Location Parse(string address)
        {
            Match m = Pattern.Match((address ?? "").Trim());
            int bit = m.Success && m.Groups[3].Value.Length > 0 ? int.Parse(m.Groups[3].Value) : 0;
            if (!m.Success || bit > 15)
            {
                throw new FormatException("Not an Omron address: \"" + address + "\" (D100, D100.15, H497.00-07)");
            }
            int word = int.Parse(m.Groups[2].Value);
            Location location = new Location(m.Groups[1].Value, word * 2, word * 16 + bit) { FieldLow = bit };
            if (m.Groups[4].Success)
            {
                location.FieldHigh = int.Parse(m.Groups[4].Value);
            }
            return location;
        }
    }
}
