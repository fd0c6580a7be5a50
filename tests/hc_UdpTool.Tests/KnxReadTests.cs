/*
 * Checks how KnxRead cuts raw bytes into frame fields and how KnxHelper reads addresses and
 * control-field bits. ReadToKnxRead decodes a whole routing indication, and the length byte for
 * additional info shifts every later field. Read only splits the header from the body behind byte
 * 7. Too short an input fails with ArgumentException rather than giving a partly filled result.
 */
using System;
using System.Linq;
using Knx;
using Xunit;

namespace UdpToolTests
{
    public class KnxReadTests
    {
        /// <summary>
        /// Takes hex pairs split by single spaces: "06 10" gives {0x06, 0x10}.
        /// </summary>
        static byte[] Bytes(string hex)
        {
            return hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        [Fact]
        public void ReadToKnxRead_SplitsRoutingIndication()
        {
            // Byte layout: 0-5 header, 6 message code, 7 additional-info length (0), 8-9 control
            // fields, 10-11 source, 12-13 destination, 14 data length, 15-16 TPCI/APCI, 17 data;
            // the declared total 0x0012 is the 18 bytes given.
            var knx = KnxRead.ReadToKnxRead(Bytes("06 10 05 30 00 12 29 00 BC E0 11 01 0A 03 01 00 80 0C"));

            Assert.Equal(0x06, knx.HeaderLenght);
            Assert.Equal(0x10, knx.KnxVersion);
            Assert.Equal(new byte[] { 0x05, 0x30 }, knx.ServiceType);
            Assert.Equal(new byte[] { 0x00, 0x12 }, knx.TotalLenght);
            Assert.Equal(0x29, knx.MessageCode);
            Assert.Equal(0, knx.AdditinalInfoLength);
            // A zero length gives an empty array, not null.
            Assert.Empty(knx.Aditional_info);
            Assert.Equal(0xBC, knx.ControlField1);
            Assert.Equal(0xE0, knx.ControlField2);
            // Source 0x11 0x01 splits into 4, 4 and 8 bits: 1.1.1; destination 0x0A 0x03 splits
            // into 5, 3 and 8 bits: 1/2/3.
            Assert.Equal("1.1.1", KnxHelper.PhysicalAddressToString(knx.SourceAddress));
            Assert.Equal("1/2/3", KnxHelper.GroupAddressToString(knx.DestAddress));
            Assert.Equal(1, knx.DataLength);
            Assert.Equal(new byte[] { 0x00, 0x80 }, knx.TPCI_APCI_Data);
            Assert.Equal(new byte[] { 0x0C }, knx.Data);
        }

        [Fact]
        public void ReadToKnxRead_AdditionalInfoMovesLaterFields()
        {
            // Two additional-info bytes move each later field two places on, so the control fields
            // start at byte 10 and the frame is 20 (0x14) bytes long.
            var knx = KnxRead.ReadToKnxRead(Bytes("06 10 05 30 00 14 29 02 AA BB BC E0 11 01 0A 03 01 00 80 0C"));

            Assert.Equal(2, knx.AdditinalInfoLength);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, knx.Aditional_info);
            Assert.Equal(0xBC, knx.ControlField1);
            Assert.Equal(0xE0, knx.ControlField2);
            Assert.Equal("1.1.1", KnxHelper.PhysicalAddressToString(knx.SourceAddress));
            Assert.Equal("1/2/3", KnxHelper.GroupAddressToString(knx.DestAddress));
            Assert.Equal(new byte[] { 0x00, 0x80 }, knx.TPCI_APCI_Data);
            Assert.Equal(new byte[] { 0x0C }, knx.Data);
        }

        /// <summary>
        /// In the second frame the four info bytes put TPCI/APCI at bytes 19-20, past the last
        /// index, 17.
        /// </summary>
        [Fact]
        public void ReadToKnxRead_ShortFrameThrows()
        {
            // 16 bytes: TPCI/APCI would end at byte 16.
            Assert.Throws<ArgumentException>(() => KnxRead.ReadToKnxRead(Bytes("06 10 05 30 00 12 29 00 BC E0 11 01 0A 03 01 00")));
            // Additional info of 4 bytes pushes the fixed part past the 18 bytes that came.
            Assert.Throws<ArgumentException>(() => KnxRead.ReadToKnxRead(Bytes("06 10 05 30 00 12 29 04 BC E0 11 01 0A 03 01 00 80 0C")));
        }

        [Fact]
        public void Read_BodyRules()
        {
            // The body is what follows byte 7, whatever the declared length says.
            var frame = KnxRead.Read(Bytes("06 10 05 30 00 20 29 01 AA BB CC"));
            // The declared total of 0x20 (32) is ignored: the three bytes that came after byte 7
            // form the body.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, frame.BodyData);
            // Byte 7 is 1, so AdditionalInfo takes one byte from the body.
            Assert.Equal(new byte[] { 0xAA }, frame.AdditionalInfo);
            Assert.Equal(0x29, frame.ConnectionHeaderStructLength);
            // The enum has no named values, so the code is compared as its byte.
            Assert.Equal(1, (byte)frame.KnxConnectionHeaderCode);

            // Exactly 8 bytes keep the zero-filled body of the declared size (12 - 8).
            Assert.Equal(new byte[4], KnxRead.Read(Bytes("06 10 05 30 00 0C 29 00")).BodyData);
            // A declared length under 8 gives an empty body.
            Assert.Empty(KnxRead.Read(Bytes("06 10 05 30 00 02 29 00")).BodyData);

            // Seven bytes stop Read, which needs bytes 6 and 7; ReadHeader accepts exactly the 6
            // header bytes and rejects 5.
            Assert.Throws<ArgumentException>(() => KnxRead.Read(Bytes("06 10 05 30 00 0C 29")));
            Assert.Equal(new byte[] { 0x05, 0x30 }, KnxRead.ReadHeader(Bytes("06 10 05 30 00 0C")).ServiceType);
            Assert.Throws<ArgumentException>(() => KnxRead.ReadHeader(Bytes("06 10 05 30 00")));
        }

        [Fact]
        public void KnxHelper_AddressRules()
        {
            // 1/2/3 packs as (1 << 3 | 2, 3) = (0x0A, 0x03); main groups use 5 bits, so 32
            // overflows.
            Assert.Equal(new byte[] { 0x0A, 0x03 }, KnxHelper.GroupAddressToByte("1/2/3"));
            Assert.Equal("31/7/255", KnxHelper.GroupAddressToString(0xFF, 0xFF));
            Assert.Throws<OverflowException>(() => KnxHelper.GroupAddressToByte("32/0/0"));

            // 1.2.3 packs as (1 << 4 | 2, 3) = (0x12, 0x03); areas use 4 bits, so 16 overflows.
            Assert.Equal(new byte[] { 0x12, 0x03 }, KnxHelper.PhysicalAddressToByte("1.2.3"));
            Assert.Equal("15.15.255", KnxHelper.PhysicalAddressToString(0xFF, 0xFF));
            Assert.Throws<OverflowException>(() => KnxHelper.PhysicalAddressToByte("16.0.0"));
        }

        [Fact]
        public void KnxHelper_ControlFieldRules()
        {
            // 0xBC: standard frame, repeat bit set, broadcast, priority bits 3.
            Assert.True(KnxHelper.StandardFrame(0xBC));
            // 0xBC is 1011 1100: bit 7 standard frame, bit 6 reserved 0, bit 5 repeat, bit 4
            // broadcast, bits 3-2 priority 3, bit 1 acknowledge 0; 0x01 sets bit 0, the error
            // confirm.
            Assert.False(KnxHelper.Reserved(0xBC));
            Assert.True(KnxHelper.Repeat(0xBC));
            Assert.True(KnxHelper.SystemBroadcast(0xBC));
            Assert.Equal(3, KnxHelper.Priority(0xBC));
            Assert.False(KnxHelper.AcknowledgeRequested(0xBC));
            Assert.True(KnxHelper.ErrorConfirm(0x01));

            // 0xE0: group address, hop count 6, frame format 0.
            Assert.True(KnxHelper.GroupAddress(0xE0));
            // 0xE0 is 1110 0000: bit 7 group address, bits 6-4 hop count 110 = 6, bits 3-0 frame
            // format 0.
            Assert.Equal(6, KnxHelper.RoutingHopCount(0xE0));
            Assert.Equal(0, KnxHelper.FrameFormat(0xE0));
            // The version byte 0x10 gives "1", the value of its high nibble.
            Assert.Equal("1", KnxHelper.KnxVersion(0x10));

            Assert.Equal(2, KnxHelper.TCPI(new byte[] { 0x00, 0x80 }));
            Assert.Equal(1, KnxHelper.ACPI(new byte[] { 0x00, 0x80, 0x00, 0x22 }));
            Assert.Equal(5, KnxHelper.ACPI(new byte[] { 0x00, 0x40 }));
        }
    }
}
