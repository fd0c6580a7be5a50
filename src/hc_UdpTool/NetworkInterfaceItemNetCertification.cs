using System;
using System.Linq;
using System.Text;

namespace hc_UdpTool
{
    /// <summary>
    /// Hex-text conversions for the ASCII/HEX switch; the one parser of hex-digit pairs.
    /// </summary>
    static class NetworkInterfaceItemNetCertification
    {
        /// <summary>
        /// Parses pairs of hex digits, e.g. "0A1F" gives {0x0A, 0x1F} and "" an empty array. Null
        /// when the text is not hex-digit pairs (an odd length or another character).
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
                return null;
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// The text whose UTF-8 bytes the hex-digit pairs give: "48656C6C6F" gives "Hello".
        /// </summary>
        public static string HexToASCII(string hex)
        {
            return Encoding.UTF8.GetString(StringToByteArray(hex));
        }

        /// <summary>
        /// The text's UTF-8 bytes as hex-digit pairs: "Hello" gives "48656C6C6F".
        /// </summary>
        public static string ASCIIToHex(string text)
        {
            return Convert.ToHexString(Encoding.UTF8.GetBytes(text));
        }
    }
}
