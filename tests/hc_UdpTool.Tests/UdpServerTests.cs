/*
 * Tests for UdpServer, the UDP listener. A listener is set up on a free loopback port, and each
 * datagram must raise ResultEvent with the sender address, decoded text and raw bytes. Once
 * stopped, the listener must report nothing more and must release the port. Setup on a port
 * already held must return false and raise ErrorMsgEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Network;
using Xunit;

namespace UdpToolTests
{
    public class UdpServerTests
    {
        /// <summary>
        /// ReuseAddress is false, so a port held by another socket cannot be shared; the
        /// port-in-use test depends on this.
        /// </summary>
        static ListenerParamSet Param(int port)
        {
            // The settings the start click sets.
            return new ListenerParamSet
            {
                SourceAddress = "127.0.0.1",
                ListenPort = port,
                ReuseAddress = false,
                ReceiveTimeout = 1000,
                ReceiveBufferSize = 64 * 1024,
                SendTimeout = 5000,
                SendBufferSize = 64 * 1024,
            };
        }

        /// <summary>
        /// The probe socket is disposed on return, which frees the port it was given so the server
        /// can bind it.
        /// </summary>
        static int FreePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void InitializeListenerAndStart_ReportEveryDatagram()
        {
            var port = FreePort();
            // Events may be raised off the test thread; TryTake with a timeout lets the test wait
            // up to 5 seconds for each one.
            var results = new BlockingCollection<UdpServer.ResultEventArgs>();
            var server = new UdpServer("127.0.0.1");
            server.ResultEvent += (s, e) => results.Add(e);
            Assert.True(server.InitializeListener(Param(port)));
            server.Start();

            using (var client = new UdpClient())
            {
                // These bytes spell "hello", which is checked against both the decoded Data and
                // the raw ByteData length.
                client.Send(new byte[] { 0x68, 0x65, 0x6C, 0x6C, 0x6F }, 5, new IPEndPoint(IPAddress.Loopback, port));
                client.Send(new byte[] { 0x01, 0x02, 0xFF }, 3, new IPEndPoint(IPAddress.Loopback, port));

                Assert.True(results.TryTake(out var first, 5000));
                Assert.Equal("127.0.0.1", first.IPAddress);
                Assert.Equal("hello", first.Data);
                Assert.Equal(5, first.ByteData.Length);
                Assert.True(results.TryTake(out var second, 5000));
                // The 0xFF byte is checked through ByteData, which holds the exact bytes received.
                Assert.Equal(new byte[] { 0x01, 0x02, 0xFF }, second.ByteData);

                server.Stop();
                // Once stopped, nothing more is reported.
                Thread.Sleep(100);
                client.Send(new byte[] { 0x01 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                // No event may arrive within 300 ms of sending after Stop.
                Assert.False(results.TryTake(out _, 300));
            }

            // The port is free again.
            using (new UdpClient(new IPEndPoint(IPAddress.Loopback, port))) { }

            // Stop before any Start has nothing to cancel.
            new UdpServer("127.0.0.1").Stop();
        }

        [Fact]
        public void InitializeListener_PortInUse_ReturnsFalseWithError()
        {
            // The holder socket keeps the port bound for the whole time InitializeListener runs.
            using (var holder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var port = ((IPEndPoint)holder.Client.LocalEndPoint).Port;
                string error = null;
                var server = new UdpServer("127.0.0.1");
                server.ErrorMsgEvent += (s, e) => error = e;

                // Failure is reported in two ways: the method returns false and ErrorMsgEvent
                // receives a message.
                Assert.False(server.InitializeListener(Param(port)));
                Assert.NotNull(error);
            }
        }
    }
}
