/*
 * Parses raw KNX datagrams held in byte arrays. ReadHeader and Read fill a KnxNetIpFrame from the
 * first six or eight bytes. ReadToKnxRead calls Read to learn the length of the additional-info
 * block, then reads every later field into a KnxRead at an offset shifted by that length. Each
 * public entry point calls EnsureLength first, so a datagram that is too short fails with
 * ArgumentException before any index is read.
 */
using System;
using System.Linq;

namespace Knx
{
    public class KnxRead
    {
        #region Properties
        /// <summary>
        /// These defaults survive only on an instance made with the public constructor, because
        /// ReadToKnxRead overwrites every one of them from the datagram.
        /// </summary>
        public byte HeaderLenght { get; private set; } = 0x06;

        public byte KnxVersion { get; private set; } = 0x10;

        public byte[] ServiceType { get; private set; } = new byte[2] { 0x05, 0x30 };

        public byte[] TotalLenght { get; private set; } = new byte[2];

        public byte MessageCode { get; private set; }

        public byte AdditinalInfoLength { get; private set; }

        public byte[] Aditional_info { get; private set; }

        public byte ControlField1 { get; private set; } = 0xBC;

        public byte ControlField2 { get; private set; } = 0xE0;

        public byte[] SourceAddress { get; private set; }
        public byte[] DestAddress { get; private set; }
        public byte DataLength { get; private set; }


        public byte[] TPCI_APCI_Data { get; private set; }
        /// <summary>
        /// Stays null when the datagram ends right after the two TPCI/APCI bytes.
        /// </summary>
        public byte[] Data { get; private set; }
        #endregion



        public static KnxRead ReadToKnxRead(byte[] data)
        {
            // Read is used here only for AdditionalInfo, whose length n shifts every later offset.
            // With byte 7 = 0, ControlField1 is byte 8, SourceAddress is bytes 10-11, DestAddress
            // is 12-13, DataLength is 14, TPCI_APCI_Data is 15-16 and Data starts at 17.
            KnxNetIpFrame knxData = Read(data);
            // Once this check passes, the Take in Read cannot have been cut short, so
            // AdditionalInfo.Length equals byte 7 and matches the Skip offset used for Data.
            EnsureLength(data, 17 + knxData.AdditionalInfo.Length);

            KnxRead c = new KnxRead()
            {
                HeaderLenght = data[0],
                KnxVersion = data[1],
                ServiceType = new byte[] { data[2], data[3] },
                TotalLenght = new byte[] { data[4], data[5] },
                MessageCode = data[6],
                AdditinalInfoLength = data[7],


                Aditional_info = knxData.AdditionalInfo,


                ControlField1 = data[8 + knxData.AdditionalInfo.Length],
                ControlField2 = data[9 + knxData.AdditionalInfo.Length],
                SourceAddress = new byte[] { data[10 + knxData.AdditionalInfo.Length], data[11 + knxData.AdditionalInfo.Length] },
                DestAddress = new byte[] { data[12 + knxData.AdditionalInfo.Length], data[13 + knxData.AdditionalInfo.Length] },
                DataLength = data[14 + knxData.AdditionalInfo.Length],
                TPCI_APCI_Data = new byte[] { data[15 + knxData.AdditionalInfo.Length], data[16 + knxData.AdditionalInfo.Length] },
            };

            if (data.Length > 17 + knxData.AdditionalInfo.Length)
                c.Data = data.Skip(17 + c.AdditinalInfoLength).ToArray();

            return c;
        }


        /// <summary>
        /// Calls ReadData only when byte 2 is 0x29, and an array of fewer than three bytes throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void ReadCEMI(byte[] data, KnxRead knx)
        {
            if (data[2] == 0x29)
                ReadData();
        }

        public static KnxNetIpFrame ReadHeader(byte[] data)
        {
            EnsureLength(data, 6);
            return new KnxNetIpFrame()
            {               
                HeaderLenght = data[0],
                KnxVersion = data[1],
                ServiceType = new byte[] { data[2], data[3] },
                
                TotalLenght = new byte[] { data[4], data[5] },
                
            };
        }

        public static KnxNetIpFrame Read(byte[] data)
        {
            EnsureLength(data, 8);
            ushort lenght = (ushort)((data[4] << 8) + data[5]); // total lenght của k dữ liệu
            var c = new KnxNetIpFrame
            {
                HeaderLenght = data[0],
                KnxVersion = data[1],
                ServiceType = new byte[] { data[2], data[3] },

                TotalLenght = new byte[] { data[4], data[5] },


                ConnectionHeaderStructLength = data[6],
                KnxConnectionHeaderCode = (Knx_Connection_Header)data[7],

                BodyData = new byte[Math.Max(lenght - 8, 0)],

                AdditionalInfo = data.Skip(8).Take(data[7]).ToArray(),
            };



            // The zero-filled array sized from bytes 4-5 (0x00 0x15 gives 21, so 13 bytes) is kept
            // only for an exactly eight-byte datagram. Longer input replaces it with all bytes
            // after offset 8, whatever the declared total length.
            if (data.Length - 8 > 0)
            {
                c.BodyData = data.Skip(8).ToArray();
            }           
            return c;
        }


        private static void ReadData()
        {

        }

        /// <summary>
        /// Throws ArgumentException when data holds fewer than length bytes, while a null array
        /// throws NullReferenceException instead.
        /// </summary>
        private static void EnsureLength(byte[] data, int length)
        {
            if (data.Length < length)
                throw new ArgumentException("Datagram is shorter than expected.", nameof(data));
        }
    }
}
