/*
 * Converts KNX addresses between dotted or slashed text and their two-byte form, and reads single
 * fields out of telegram header bytes. Each method is static, keeps no state, and works only with
 * shifts and masks. Convert.ToByte throws OverflowException when a shifted value exceeds 255, and
 * the parsing methods throw on malformed text.
 */
using System;

namespace Knx
{
    internal class KnxHelper
    {
        public static byte[] GroupAddressToByte(string address)
        {
            string[]addressSplit;
            byte byte1;
            byte byte2;

            // A string with fewer than three parts throws IndexOutOfRangeException, and a
            // non-numeric part throws FormatException.
            addressSplit = address.Split('/');

            byte1 = Convert.ToByte(addressSplit[0]);
            // The main group takes the top five bits, so any value above 31 overflows. For example
            // "1/2/3" gives 1<<3 = 8.
            byte1 = Convert.ToByte((byte1 << 3));
            // The middle group is ORed in without a mask, so it must stay within 0 to 7 to keep
            // clear of the main-group bits: 8|2 = 0x0A, and the result is {0x0A, 0x03}.
            byte1 |= Convert.ToByte(addressSplit[1]);


            byte2 = Convert.ToByte(addressSplit[2]);

            byte[] data = new byte[] {
                byte1,
                byte2
            };
            return data;
        }

        public static string GroupAddressToString(byte[] byteAddress)
        {
            Byte mainGroup, middleGroup, subGroup;

            mainGroup = Convert.ToByte(byteAddress[0] >> 3);
            // Shifting left by 5 and masking to one byte drops the main-group bits; shifting back
            // leaves the low three bits. For 0x0A that is 0x40>>5 = 2, so the result is "1/2/3".
            middleGroup = Convert.ToByte((byteAddress[0] << 5) & 0xFF);
            middleGroup = Convert.ToByte(middleGroup >> 5);
            subGroup = byteAddress[1];

            return (mainGroup + "/" + middleGroup + "/" + subGroup);
        }

        public static string GroupAddressToString(byte byte1, byte byte2)
        {
            Byte mainGroup, middleGroup, subGroup;

            mainGroup = Convert.ToByte(byte1 >> 3);
            middleGroup = Convert.ToByte((byte1 << 5) & 0xFF);
            middleGroup = Convert.ToByte(middleGroup >> 5);
            subGroup = byte2;

            return (mainGroup + "/" + middleGroup + "/" + subGroup);
        }

        public static byte[] PhysicalAddressToByte(string address)
        {
            string[]addressSplit;
            byte byte1;
            byte byte2;

            addressSplit = address.Split('.');

            byte1 = Convert.ToByte(addressSplit[0]);
            // Area takes the high nibble, so "1.2.3" gives 1<<4 = 16, then 16|2 = 0x12; line must
            // stay within 0 to 15.
            byte1 = Convert.ToByte((byte1 << 4));
            byte1 |= Convert.ToByte(addressSplit[1]);

            byte2 = Convert.ToByte(addressSplit[2]);

            byte[] data = new byte[] {
                byte1,
                byte2
            };
            return data;
        }
        public static string PhysicalAddressToString(byte[] byteAddress)
        {
            Byte area, line, device;

            area = Convert.ToByte(byteAddress[0] >> 4);
            // The same shift-and-mask trick isolates the low nibble: 0x12 gives 0x20>>4 = 2.
            line = Convert.ToByte((byteAddress[0] << 4) & 0xFF);
            line = Convert.ToByte(line >> 4);
            device = byteAddress[1];

            return (area + "." + line + "." + device);
        }
        public static string PhysicalAddressToString(byte byte1, byte byte2)
        {
            Byte area, line, device;

            area = Convert.ToByte(byte1 >> 4);
            line = Convert.ToByte((byte1 << 4) & 0xFF);
            line = Convert.ToByte(line >> 4);
            device = byte2;

            return (area + "." + line + "." + device);
        }

        public static string KnxVersion(byte byte1)
        {
            Byte knxVersion;
            // Returns the high nibble as decimal text, e.g. 0x10 gives "1".
            knxVersion = Convert.ToByte(byte1 >> 4);
            return Convert.ToString(knxVersion);
        }

        public static bool StandardFrame(byte control1)
        {
            if ((control1 & (1 << 7)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static bool Reserved(byte control1)
        {
            if ((control1 & (1 << 6)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static bool Repeat(byte control1)
        {
            if ((control1 & (1 << 5)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static bool SystemBroadcast(byte control1)
        {
            if ((control1 & (1 << 4)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static int Priority(byte control1)
        {
            Byte byteBuffer;
            // Masking with 0x0C keeps bits 3 and 2, and the shift moves them down: 0x0C gives 3.
            byteBuffer = Convert.ToByte(control1 & ((1 << 2) | (1 << 3)));
            return byteBuffer >> 2;
        }

        public static bool AcknowledgeRequested(byte control1)
        {
            if ((control1 & (1 << 1)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static bool ErrorConfirm(byte control1)
        {
            if ((control1 & (1 << 0)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static bool GroupAddress(byte control1)
        {
            // Tests the same bit 7 as StandardFrame; the two differ only in which byte a caller
            // passes.
            if ((control1 & (1 << 7)) == 0)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public static int RoutingHopCount(byte control1)
        {
            Byte byteBuffer;
            // Bits 6 to 4 give the hop count: 0xE0 shifts to 0x0E, and masking with 7 leaves 6.
            byteBuffer = Convert.ToByte(control1 >> 4);
            return Convert.ToInt32(byteBuffer & 0b00000111);
        }

        public static int FrameFormat(byte control1)
        {
            Byte ExtendedFrameFormat;
            ExtendedFrameFormat = Convert.ToByte(control1 & 0b00001111);

            return ExtendedFrameFormat;
        }

        public static int TCPI(byte[] bytes)
        {
            byte tcpi;

            // The two highest bits of bytes[1] give a code from 0 to 3; 0x80 gives 2. Arrays
            // shorter than two bytes throw.
            tcpi = Convert.ToByte((bytes[1] >> 6) & 0b0000000000000011);
            return Convert.ToInt32(tcpi);
        }

        public static int ACPI(byte[] bytes)
        {
            int returnValue;
            byte tcpi;
            byte temp;

            tcpi = Convert.ToByte((bytes[1] >> 6) & 0b0000000000000011);

            if (tcpi == 2)
            {
                // This sum is only used when the code is 2. A bytes[3] of 0x80 or above overflows
                // Convert.ToByte. Otherwise 0x22, 0x20 and 0x24 map to 1, 0 and 3.
                temp = Convert.ToByte(bytes[3] + 0x80);
                if (temp == 0xA2)
                {
                    returnValue = 1;
                }
                else if (temp == 0xA0)
                {
                    returnValue = 0;

                }
                else if (temp == 0xA4)
                {
                    returnValue = 3;

                }
                else
                {
                    returnValue = 4;
                }
            }
            else
            {
                // Any code other than 2 yields 5 without reading bytes[3].
                returnValue = 5;
            }
            return returnValue;
        }
    }
}
