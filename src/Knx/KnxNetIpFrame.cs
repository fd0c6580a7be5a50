namespace Knx
{
    /// <summary>
    /// Byte 7 of a frame as KnxRead.Read keeps it: the second byte of the connection header. It
    /// has no named values; the number is kept as it was read.
    /// </summary>
    public enum Knx_Connection_Header : byte
    {
    }

    /// <summary>
    /// A KNXnet/IP frame as KnxRead.Read splits it, raw bytes only: the 6-byte header, the two
    /// bytes that follow it, and the body behind byte 7. Knx.KnxDatagram is the decoded view.
    /// </summary>
    public class KnxNetIpFrame
    {
        public byte HeaderLenght { get; set; }

        public byte KnxVersion { get; set; }

        public byte[] ServiceType { get; set; }

        public byte[] TotalLenght { get; set; }

        public byte ConnectionHeaderStructLength { get; set; }

        public Knx_Connection_Header KnxConnectionHeaderCode { get; set; }

        public byte[] BodyData { get; set; }

        /// <summary>
        /// The data[7] bytes that follow byte 7.
        /// </summary>
        public byte[] AdditionalInfo { get; set; }
    }
}
