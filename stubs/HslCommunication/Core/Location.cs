// Stand-in for the HslCommunication package (see stubs/HslCommunication): where a parsed address lives.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace HslCommunication.Core
{
    /// <summary>Where a vendor address lives in the stand-in PLC's memory.</summary>
    internal sealed class Location
    {
        private static readonly Regex DevicePattern = new Regex(@"^([A-Z])([0-9A-F]+)(?:\.(-?\d*))?$", RegexOptions.IgnoreCase);

        public Location(string area, int offset, int bit)
        {
            if (string.IsNullOrEmpty(area) || area.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) >= 0)
            {
                throw new FormatException("Bad area name \"" + area + "\"");
            }
            Area = area.ToUpperInvariant();
            Offset = offset;
            Bit = bit;
        }

        public string Area { get; }

        /// <summary>Byte offset for byte, word and string access; -1 when the area holds bits only.</summary>
        public int Offset { get; }

        /// <summary>Bit number counted from the start of the area, for bool access; -1 when not a bit.</summary>
        public int Bit { get; }

        /// <summary>First bit of the 16-bit word that 16-bit access reads and writes.</summary>
        public int FieldLow { get; set; }

        /// <summary>Last bit of the 16-bit word that 16-bit access reads and writes.</summary>
        public int FieldHigh { get; set; } = 15;

        /// <summary>
        /// Parses a Melsec or Delta device address: a device letter, its number, and for a word
        /// device an optional ".bit" (0-15) that only bool access uses; other access ignores what
        /// follows the dot, so "D100.22" is word D100. Bit devices hold bits only.
        /// </summary>
        /// <param name="words">letters of the word devices</param>
        /// <param name="bits">letters of the bit devices</param>
        /// <param name="hex">letters of the devices numbered in hexadecimal</param>
        public static Location ParseDevice(string address, string words, string bits, string hex)
        {
            Match m = DevicePattern.Match((address ?? "").Trim());
            string letter = m.Groups[1].Value.ToUpperInvariant();
            NumberStyles style = hex.Contains(letter) ? NumberStyles.AllowHexSpecifier : NumberStyles.None;
            if (!m.Success || !(words + bits).Contains(letter) || !int.TryParse(m.Groups[2].Value, style, CultureInfo.InvariantCulture, out int number))
            {
                throw new FormatException("Not a device address: \"" + address + "\" (word devices " + words + ", bit devices " + bits + ", hexadecimal " + hex + ")");
            }
            if (bits.Contains(letter))
            {
                return new Location(letter, -1, number);
            }
            string suffix = m.Groups[3].Value;
            int bit = suffix.Length == 0 ? 0 : int.TryParse(suffix, out int b) && b >= 0 && b <= 15 ? b : -1;
            return new Location(letter, number * 2, bit < 0 ? -1 : number * 16 + bit);
        }
    }
}
