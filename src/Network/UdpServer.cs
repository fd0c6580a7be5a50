/*
 * Receives UDP datagrams in one of two modes and raises them as events. After InitializeListener
 * opens a configured socket, Start runs ReceiveListener, which raises ResultEvent for each
 * datagram. With no socket, Start runs StartListener instead: it binds Port, joins a multicast
 * group when the address is in range, and raises Receive only for matching datagrams. Stop cancels
 * the shared source and closes the socket, so the next Start goes back to StartListener unless
 * InitializeListener runs again. TaskExtension lets StartListener give up a ReceiveAsync that
 * takes no token.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Network
{
    static class TaskExtension
    {
        /// <summary>
        /// Races the task against one completed by the token. When cancellation wins, it throws
        /// OperationCanceledException and leaves the original task running, unobserved.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<object>();
            // Disposing the registration after the race stops the callback from outliving this
            // call.
            using (cancellationToken.Register(s => ((TaskCompletionSource<object>)s).TrySetResult(null), tcs))
                if (task != await Task.WhenAny(task, tcs.Task))
                    throw new OperationCanceledException(cancellationToken);
            // Awaits again to return the result or rethrow the task's own exception.
            return await task;
        }
    }

    /// <summary>
    /// After InitializeListener, reports every datagram on its socket as ResultEvent. Without it,
    /// Start listens on Port and passes on only datagrams from IpAddress whose length is exactly
    /// BufferSize.
    /// </summary>
    class UdpServer : BaseUdpTcpServer, IProgress<UdpServer.ResultEventArgs>
    {
        /// <summary>
        /// Token source of the running loop; each Start replaces it.
        /// </summary>
        CancellationTokenSource source = null;

        /// <summary>
        /// Opened by InitializeListener; while it is null, Start runs StartListener.
        /// </summary>
        UdpClient socket;

        string ipAddress;
        int port;
        /// <summary>
        /// Exact datagram length that StartListener passes on. Left at 0, only empty datagrams
        /// pass.
        /// </summary>
        int buffersize;
        int ttl;
        /// <summary>
        /// Must be a dotted quad even when no group is wanted, or StartListener stops. It is joined
        /// only in the 224 to 239 range.
        /// </summary>
        string multicastAddress;

        Encoding enc = Encoding.Default;

        public class ResultEventArgs : EventArgs
        {
            string iPAddress;
            string data;
            byte[] byteData;

            public string IPAddress { get => iPAddress; set => iPAddress = value; }
            public string Data { get => data; set => data = value; }
            public byte[] ByteData { get => byteData; set => byteData = value; }
        }

        public delegate void ResultEventHandler(object sender, ResultEventArgs e);
        public event ResultEventHandler ResultEvent;

        public event EventHandler<ResultEventArgs> Receive;
        public event EventHandler<ResultEventArgs> ReceiveThreadSave;
        public event EventHandler<string> Log;

        public string IpAddress { get => ipAddress; set => ipAddress = value; }
        public int Port { get => port; set => port = value; }
        public int BufferSize { get => buffersize; set => buffersize = value; }
        public int TTL { get => ttl; set => ttl = value; }
        public string MulticastAddress { get => multicastAddress; set => multicastAddress = value; }
        public Encoding SetEncoding { get => enc; set => enc = value; }

        public UdpServer(int port, string ipAddress = "")
        {
            this.port = port;
            this.ipAddress = ipAddress;
        }

        /// <summary>
        /// Leaves port at 0, so StartListener's UdpClient binds any free port.
        /// </summary>
        public UdpServer(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        /// <summary>
        /// Opens the socket on SourceAddress:ListenPort with the param's options and joins the
        /// multicast group on that interface when MulticastEnable is set. False, with the reason
        /// raised as ErrorMsgEvent, when the socket can't be opened.
        /// </summary>
        public bool InitializeListener(ListenerParamSet param)
        {
            // ReuseAddress is set before Bind so it takes effect for this bind. The group is
            // joined on the interface of SourceAddress.
            var udp = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, param.ReuseAddress);
                udp.Client.ReceiveTimeout = param.ReceiveTimeout;
                udp.Client.ReceiveBufferSize = param.ReceiveBufferSize;
                udp.Client.SendTimeout = param.SendTimeout;
                udp.Client.SendBufferSize = param.SendBufferSize;
                udp.Client.Bind(new IPEndPoint(IPAddress.Parse(param.SourceAddress), param.ListenPort));
                if (param.MulticastEnable)
                    udp.JoinMulticastGroup(IPAddress.Parse(param.MulticastAddress), IPAddress.Parse(param.SourceAddress));
            }
            catch (Exception ex)
            {
                // On failure the new client is closed and socket keeps its previous value.
                udp.Close();
                OnErrorMsg(ex.Message);
                return false;
            }
            socket = udp;
            return true;
        }

        /// <summary>
        /// Closing the socket also ends a pending ReceiveAsync in ReceiveListener. Setting socket
        /// to null makes the next Start use StartListener.
        /// </summary>
        public void Stop()
        {
            source?.Cancel();
            socket?.Close();
            socket = null;
        }

        public async void Start()
        {
            // A new source is made without cancelling the old one, so Stop reaches only the latest
            // loop.
            source = new CancellationTokenSource();

            //여기서 error가 발생해도 잡아낼수가 없다.
            //async void Task의 특징이다.
            Task task = socket != null ? ReceiveListener(socket, source.Token) : StartListener(this, source.Token);
            await task;
        }

        /// <summary>
        /// Raises ResultEvent for every datagram on the socket until Stop. The awaits keep the
        /// caller's context, so the event is raised on the thread that called Start.
        /// </summary>
        private async Task ReceiveListener(UdpClient udp, CancellationToken token)
        {
            // Ends on the first receive error. An error caused by Stop or cancellation is not
            // reported as an error message.
            while (true)
            {
                UdpReceiveResult receivedResults;
                try
                {
                    receivedResults = await udp.ReceiveAsync(token);
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested)
                        OnErrorMsg(ex.Message);
                    break;
                }

                // Data is always decoded as UTF-8, whatever SetEncoding holds. ByteData is the
                // received buffer itself.
                ResultEvent?.Invoke(this, new ResultEventArgs()
                {
                    IPAddress = receivedResults.RemoteEndPoint.Address.ToString(),
                    Data = Encoding.UTF8.GetString(receivedResults.Buffer),
                    ByteData = receivedResults.Buffer,
                });
            }
        }
        
        /// <summary>
        /// A failed address check shows a message box and returns without binding.
        /// </summary>
        private async Task StartListener(IProgress<ResultEventArgs> progress, CancellationToken token)
        {
            if (isValid(ipAddress) == false)
            {
                MessageBox.Show("IP Address Error.");
                return;
            }
            if (isValid(multicastAddress) == false)
            {
                MessageBox.Show("MulitCast IP Address Error.");
                return;
            }

            // Binds to any local address on Port. The constructor throws if the port is already
            // taken. The socket is released when the method ends, also by an exception.
            using var listener = new UdpClient(port);
            // A multicast address (224.0.0.0 to 239.255.255.255) is joined so its datagrams arrive.
            var multicast = IPAddress.Parse(multicastAddress);
            if ((multicast.GetAddressBytes()[0] & 0xF0) == 0xE0)
                listener.JoinMulticastGroup(multicast);
            while (true)
            {
                // This is checked only between datagrams. A wait already in progress is ended by
                // WithCancellation.
                if (token.IsCancellationRequested)
                {
                    OnLog("Cancel Task");
                    break;
                }

                UdpReceiveResult receivedResults;
                try
                {
                    // On cancellation the abandoned receive ends when listener is disposed on
                    // leaving the method. Other socket errors escape and fault the task.
                    receivedResults = await listener.ReceiveAsync().WithCancellation(token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                if ( ipAddress.Equals(receivedResults.RemoteEndPoint.Address.ToString()) == false)
                    continue;

                ResultEventArgs args = new ResultEventArgs();

                // With BufferSize 8, an 8-byte datagram passes and 7- or 9-byte ones are dropped
                // silently.
                if (receivedResults.Buffer.Length != buffersize)
                {
                    continue;
                }

                args.ByteData = receivedResults.Buffer;
                args.Data = Encoding.UTF8.GetString(receivedResults.Buffer);
                args.IPAddress = receivedResults.RemoteEndPoint.Address.ToString();

                // Raised on the context that awaited, which is the thread that called Start.
                OnReceive(args);
            }
        }

        public static bool isValid(string ip)
        {
            // https://stackoverflow.com/questions/11412956/what-is-the-best-way-to-validate-ip-address
            bool isValid = false;
            isValid = System.Text.RegularExpressions.Regex.IsMatch(ip, @"^([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])$");
            return isValid;
        }

        protected virtual void OnReceive(ResultEventArgs value)
        {
            EventHandler<ResultEventArgs> handler = this.Receive;
            if (handler != null)
                handler(this, value);
        }
        
        /// <summary>
        /// Dispatcher.Invoke blocks until the handler has run on the UI thread, and needs
        /// Application.Current.
        /// </summary>
        protected virtual void OnReceiveThreadSave(ResultEventArgs value)
        {
            EventHandler<ResultEventArgs> handler = this.ReceiveThreadSave;
            if (handler != null)
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    handler(this, value);
                }));
        }
        /// <summary>
        /// Logs the fixed text "Report" and ignores value.
        /// </summary>
        public void Report(ResultEventArgs value)
        {
            if (this.Log != null)
                this.Log(this, "Report");
        }
        protected virtual void OnLog(string info)
        {
            EventHandler<string> handler = this.Log;
            if (handler != null)
                handler(this, info);
        }

    }
}
