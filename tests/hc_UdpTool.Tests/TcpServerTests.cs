/*
 * Runs TcpServer on loopback against a real TcpClient. The test checks that each write is reported
 * through ResultEvent and answered with the fixed reply, and that Stop closes client connections.
 * When the port is already taken, opening fails with false and an error event instead of an
 * exception.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Network;
using Xunit;

namespace UdpToolTests
{
    public class TcpServerTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free port; the probe is stopped so that the server
        /// can bind that port.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void Start_ReportsEachMessageAndAnswersWithTheReply()
        {
            var port = FreePort();
            // The test thread waits on this collection with a timeout until the server's read loop
            // has raised the event.
            var results = new BlockingCollection<TcpServer.ResultEventArgs>();
            var server = new TcpServer("127.0.0.1", port, Encoding.UTF8.GetBytes("pong"));
            server.ResultEvent += (s, e) => results.Add(e);
            Assert.True(server.RestartTcpServer());
            // Start is async void and returns at its first await, so the test goes on while the
            // server accepts.
            server.Start();
            try
            {
                using (var client = new TcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    client.Connect(IPAddress.Loopback, port);
                    var stream = client.GetStream();

                    for (var i = 0; i < 2; i++)
                    {
                        stream.Write(Encoding.UTF8.GetBytes("ping"), 0, 4);
                        var buffer = new byte[4];
                        var read = 0;
                        // Read may return fewer bytes than asked for, so the loop gathers all four
                        // reply bytes.
                        while (read < 4)
                            read += stream.Read(buffer, read, 4 - read);
                        Assert.Equal("pong", Encoding.UTF8.GetString(buffer));

                        // Waits up to five seconds for the report of this round's message.
                        Assert.True(results.TryTake(out var result, 5000));
                        Assert.Equal("127.0.0.1", result.IPAddress);
                        Assert.Equal("ping", result.Data);
                        Assert.Equal(4, result.ByteData.Length);
                    }

                    // Stop closes the client's connection too.
                    server.Stop();
                    // A read of 0 bytes means the server side closed the connection.
                    Assert.Equal(0, stream.Read(new byte[4], 0, 4));
                }
            }
            finally
            {
                // This is the second Stop when the try block completes; the test relies on a
                // repeated Stop not throwing.
                server.Stop();
            }
        }

        [Fact]
        public void RestartTcpServer_PortInUse_ReturnsFalseWithError()
        {
            // Holding a port on loopback makes the server's bind to it fail, so RestartTcpServer
            // catches the error, raises it as ErrorMsgEvent and returns false.
            var holder = new TcpListener(IPAddress.Loopback, 0);
            holder.Start();
            try
            {
                string error = null;
                var server = new TcpServer("127.0.0.1", ((IPEndPoint)holder.LocalEndpoint).Port, new byte[0]);
                server.ErrorMsgEvent += (s, e) => error = e;

                Assert.False(server.RestartTcpServer());
                Assert.NotNull(error);
            }
            finally
            {
                holder.Stop();
            }
        }
    }
}
