using System;
using System.Text;

namespace Network
{
    /// <summary>
    /// How a typed text becomes the bytes to send: as ASCII text or as hex-digit pairs.
    /// </summary>
    class HexWay
    {
        public bool IsASCII { get; }

        public HexWay(bool isASCII)
        {
            IsASCII = isASCII;
        }

        /// <summary>
        /// ASCII: the text's UTF-8 bytes. HEX: the bytes of its hex-digit pairs, or a
        /// FormatException when the text is not hex-digit pairs.
        /// </summary>
        public byte[] GetBytes(string text)
        {
            if (IsASCII)
                return Encoding.UTF8.GetBytes(text);
            return hc_UdpTool.NetworkInterfaceItemNetCertification.StringToByteArray(text)
                ?? throw new FormatException("'" + text + "' is not hex-digit pairs");
        }
    }
}
