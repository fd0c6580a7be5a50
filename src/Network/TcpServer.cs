using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Network
{
    /// <summary>
    /// Listens on ipAddress:port, reports each message a client sends and answers it with the
    /// reply. The awaits keep the caller's context, so events are raised on the thread that called
    /// Start.
    /// </summary>
    class TcpServer : BaseUdpTcpServer
    {
        public class ResultEventArgs : EventArgs
        {
            public string IPAddress { get; set; }
            public string Data { get; set; }
            public byte[] ByteData { get; set; }
        }

        public delegate void ResultEventHandler(object sender, ResultEventArgs e);
        public event ResultEventHandler ResultEvent;

        readonly string ipAddress;
        readonly int port;
        readonly byte[] reply;

        TcpListener listener;
        CancellationTokenSource source;
        readonly List<TcpClient> clients = new List<TcpClient>();

        public TcpServer(string ipAddress, int port, byte[] reply)
        {
            this.ipAddress = ipAddress;
            this.port = port;
            this.reply = reply;
        }

        /// <summary>
        /// Opens the listening socket. False, with the reason raised as ErrorMsgEvent, when it
        /// can't be opened.
        /// </summary>
        public bool RestartTcpServer()
        {
            try
            {
                listener = new TcpListener(IPAddress.Parse(ipAddress), port);
                listener.Start();
                return true;
            }
            catch (Exception ex)
            {
                listener = null;
                OnErrorMsg(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Accepts clients until Stop; each is served on its own.
        /// </summary>
        public async void Start()
        {
            source = new CancellationTokenSource();
            var token = source.Token;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(token);
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested)
                        OnErrorMsg(ex.Message);
                    return;
                }
                lock (clients)
                    clients.Add(client);
                _ = Serve(client, token);
            }
        }

        /// <summary>
        /// Each read is one message: it is reported, then the reply is written back.
        /// </summary>
        private async Task Serve(TcpClient client, CancellationToken token)
        {
            var address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            var buffer = new byte[64 * 1024];
            try
            {
                var stream = client.GetStream();
                int count;
                while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    var data = buffer.Take(count).ToArray();
                    ResultEvent?.Invoke(this, new ResultEventArgs()
                    {
                        IPAddress = address,
                        Data = Encoding.UTF8.GetString(data),
                        ByteData = data,
                    });
                    await stream.WriteAsync(reply, 0, reply.Length, token);
                }
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested)
                    OnErrorMsg(ex.Message);
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Ends accepting and serving, and closes every socket.
        /// </summary>
        public void Stop()
        {
            source?.Cancel();
            listener?.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                    client.Close();
                clients.Clear();
            }
        }
    }
}
