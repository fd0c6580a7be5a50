/*
 * Tests for UDP sending over loopback and for the address and hex helpers it uses. A receiver is
 * bound to a port the OS picks, the port number is handed to the sender as text, and the test
 * checks the bytes that arrive. The send tests cover ASCII mode, hex mode, sending from a chosen
 * interface and the static SendData. Other tests cover address validation, address normalization
 * and hex conversion.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using hc_UdpTool;
using Xunit;

namespace UdpToolTests
{
    public class UdpSenderTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read back from LocalEndPoint.
        /// WaitAsync throws TimeoutException after 5 seconds, so a lost datagram fails the test
        /// instead of hanging it.
        /// </summary>
        static async Task<byte[]> SendAndReceive(string text, bool ascii)
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port.ToString();

                // As SendUDP calls it, with index 0 (any interface) passed as null.
                new Network.UdpSender().Send(text, new Network.HexWay(ascii), "127.0.0.1", port, null);

                var result = await receiver.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5));
                return result.Buffer;
            }
        }

        [Fact]
        public async Task Send_AsciiTextArrivesAsItsBytes()
        {
            Assert.Equal(Encoding.UTF8.GetBytes("hello"), await SendAndReceive("hello", true));
        }

        [Fact]
        public async Task Send_HexTextArrivesAsThePairsBytes()
        {
            // In hex mode each pair of digits becomes one byte: 68 65 6C 6C 6F are the bytes of
            // "hello".
            Assert.Equal(Encoding.UTF8.GetBytes("hello"), await SendAndReceive("68656C6C6F", false));
        }

        [Fact]
        public void Send_FromGivenInterface_BadHexThrows()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Receive below blocks, so this timeout makes it throw a SocketException instead
                // of waiting forever.
                receiver.Client.ReceiveTimeout = 5000;
                var port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port.ToString();

                new Network.UdpSender().Send("x", new Network.HexWay(true), "127.0.0.1", port, new Network.NetworkInterfaceItem("lo", "127.0.0.1"));

                IPEndPoint from = null;
                Assert.Equal(new byte[] { (byte)'x' }, receiver.Receive(ref from));
                // The datagram must come from the loopback address of the interface item given to
                // Send.
                Assert.Equal(IPAddress.Loopback, from.Address);
            }
            // "48656" has five digits, an odd count, so hex mode is expected to raise
            // FormatException.
            Assert.Throws<FormatException>(() => new Network.UdpSender().Send("48656", new Network.HexWay(false), "127.0.0.1", "9", null));
        }

        [Fact]
        public async Task SendData_SendsOnceAndFaultsOnABadAddress()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;

                await Network.UdpSender.SendData("hello", "127.0.0.1", port);

                Assert.Equal(Encoding.UTF8.GetBytes("hello"), (await receiver.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5))).Buffer);
                // "no address" does not parse as an IP, so the task faults with FormatException.
                await Assert.ThrowsAsync<FormatException>(() => Network.UdpSender.SendData("hello", "no address", port));
            }
            // Stop before any Send has nothing to cancel.
            new Network.UdpSender().Stop();
        }

        [Fact]
        public void Validate_IpAddressTxt()
        {
            Assert.True(hc_UdpTool.Helper.Validate.IpAddressTxt("192.168.1.5"));
            // A trailing space is enough for the address to be rejected, and so are three octets.
            Assert.False(hc_UdpTool.Helper.Validate.IpAddressTxt("192.168.1.5 "));
            Assert.False(hc_UdpTool.Helper.Validate.IpAddressTxt("192.168.1"));
        }

        [Fact]
        public void UserValue2IP_DropsPaddedZeros()
        {
            // Each octet loses its leading zeros; "000" becomes "0".
            Assert.Equal("192.168.1.5", MyIP.UserValue2IP("192.168.01.05"));
            Assert.Equal("10.0.0.100", MyIP.UserValue2IP("010.000.00.100"));
            // Surrounding whitespace is trimmed, and a host name with no numeric octets is
            // returned unchanged.
            Assert.Equal("127.0.0.1", MyIP.UserValue2IP(" 127.0.0.1 "));
            Assert.Equal("host.local", MyIP.UserValue2IP("host.local"));
        }

        [Fact]
        public void HexConversions()
        {
            // Hex digits are read in either case, so "0a1F" gives 0x0A and 0x1F. Empty input gives
            // an empty array.
            Assert.Equal(new byte[] { 0x0A, 0x1F }, NetworkInterfaceItemNetCertification.StringToByteArray("0a1F"));
            Assert.Empty(NetworkInterfaceItemNetCertification.StringToByteArray(""));
            // An odd digit count, non-hex characters or a "0x" prefix all give null rather than an
            // exception.
            Assert.Null(NetworkInterfaceItemNetCertification.StringToByteArray("ABC"));
            Assert.Null(NetworkInterfaceItemNetCertification.StringToByteArray("hello!"));
            Assert.Null(NetworkInterfaceItemNetCertification.StringToByteArray("0x0D"));

            Assert.Equal("Hello", NetworkInterfaceItemNetCertification.HexToASCII("48656C6C6F"));
            // ASCIIToHex writes uppercase digits, so it reverses the HexToASCII line above.
            Assert.Equal("48656C6C6F", NetworkInterfaceItemNetCertification.ASCIIToHex("Hello"));
        }
    }
}
