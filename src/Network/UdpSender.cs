/*
 * Sends UDP datagrams, either once or in a loop that repeats the same bytes every second until it
 * is cancelled. The Send(string) and Send(byte[]) overloads go to the address and port already
 * stored on the instance; the overloads that take an address store it first. Both paths then run
 * StartSender on a fresh token from source. StartSender checks the address, binds and sets the
 * multicast interface and TTL, then sends in a loop, raising Receive and Log after each datagram.
 * The HexWay overload and the static SendData methods each send one datagram on their own client
 * and share no state with the loop.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Network
{
    class UdpSender :IProgress<string>
    {
        /// <summary>
        /// Token source of the running send loop. It stays null until the first looping Send, and
        /// both looping Send paths replace it.
        /// </summary>
        CancellationTokenSource source = null;

        string ipAddress;
        string localIPAddress;
        int port;
        int ttl;
        int interfaceIndex;

        Encoding enc = Encoding.Default;
        
        public event EventHandler<string> Receive;
        public event EventHandler<string> ReceiveThreadSave;
        public event EventHandler<string> Log;

        public string IpAddress { get => ipAddress; set => ipAddress = value; }
        public string LocalIPAddress { get => localIPAddress; set => localIPAddress = value; }
        public int Port { get => port; set => port = value; }
        public int TTL { get => ttl; set => ttl = value; }
        /// <summary>
        /// Holds the interface index in network byte order as StartSender last wrote it, not the
        /// raw index.
        /// </summary>
        public int ifaceIndex { get => interfaceIndex; set => interfaceIndex = value; }
        public Encoding SetEncoding { get => enc; set => enc = value; }

        public UdpSender()
        {
        }

        public UdpSender(int port, string ipAddress = "")
        {
            this.port = port;
            this.ipAddress = ipAddress;
        }

        public void Stop()
        {
            source?.Cancel();
        }

        /// <summary>
        /// Encodes as UTF-8 and starts the loop toward the stored IpAddress and Port.
        /// </summary>
        public Task Send(string data)
        {
            byte[] sendBytes = Encoding.UTF8.GetBytes(data);
            return Send(sendBytes);
        }

        /// <summary>
        /// The returned task ends with the loop, and carries its exception when sending fails.
        /// </summary>
        public Task Send(byte[] data)
        {
            // Each Send stops the loop before it and replaces source, so Stop ends the one that is
            // still sending.
            source?.Cancel();
            source = new CancellationTokenSource();

            Task task = StartSender(data, this, source.Token);
            return task;
        }

        /// <summary>
        /// Sends the text once, as one datagram, from the interface's address when one is given.
        /// A malformed address, port or hex text throws.
        /// </summary>
        public void Send(string data, HexWay hexWay, string ipAddress, string port, NetworkInterfaceItem networkInterface)
        {
            byte[] sendBytes = hexWay.GetBytes(data);
            using (UdpClient sender = new UdpClient())
            {
                // Without an interface the OS picks the source address. Port 0 lets it pick any
                // free local port.
                if (networkInterface != null)
                    sender.Client.Bind(new IPEndPoint(IPAddress.Parse(networkInterface.IPv4), 0));
                // Convert.ToInt32 throws on port text that is not a number.
                sender.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Parse(hc_UdpTool.MyIP.UserValue2IP(ipAddress)), Convert.ToInt32(port)));
            }
        }

        public Task Send(string data, string ipAddress, int port)
        {
            byte[] sendBytes = Encoding.UTF8.GetBytes(data);
            return Send(sendBytes, ipAddress, port);
        }
                
        /// <summary>
        /// Unlike Send(byte[]), this awaits the loop, so the returned task also ends only when the
        /// loop stops or fails.
        /// </summary>
        public async Task Send(byte[] data, string ipAddress, int port)
        {
            // The earlier loop sees the cancellation at its next check, up to a second later,
            // because Task.Delay is not given the token.
            source?.Cancel();
            source = new CancellationTokenSource();

            // These writes must come before StartSender, which reads the fields. A later
            // Send(byte[]) reuses them.
            this.IpAddress = ipAddress;
            this.Port = port;
                        
            await StartSender(data, this, source.Token);
        }
        
        /// <summary>
        /// Needs a dotted-quad ipAddress. Empty or other text shows a message box and ends the task
        /// without sending.
        /// </summary>
        private async Task StartSender(byte[] data, IProgress<string> progress, CancellationToken token)
        {
            if (isValid(ipAddress) == false)
            {
                MessageBox.Show("IP Address Error.");
                return;
            }

            using UdpClient sender = new UdpClient();

            // Port 0 lets the OS choose the source port. Text that is not an address makes Parse
            // throw, which faults the task.
            if (LocalIPAddress != "" && LocalIPAddress != null)
                sender.Client.Bind(new IPEndPoint(IPAddress.Parse(LocalIPAddress), 0));

            // Every local IPv4 address, or only LocalIPAddress when one is set, sets the multicast
            // interface and TTL in turn. The last matching interface is the one that stays in effect.
            foreach (var item in IPGlobalProperties.GetIPGlobalProperties().GetUnicastAddresses())
            {
                if (item.Address.AddressFamily == AddressFamily.InterNetwork && (LocalIPAddress == "" || LocalIPAddress == null || item.Address.ToString() == LocalIPAddress))
                {
                    // Finds the interface that owns the matched address by comparing the text of
                    // each IPv4 address.
                    foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        foreach (var ipInformation in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (ipInformation.Address.AddressFamily != AddressFamily.InterNetwork)
                                continue;

                            if (ipInformation.Address.ToString() == item.Address.ToString())
                            {
                                //멀티 캐스트로 송신할 인터페이스를 설정
                                IPv4InterfaceProperties IPv4Properties = networkInterface.GetIPProperties().GetIPv4Properties();
                                // The option reads the integer as an address in network byte
                                // order. On a little-endian machine, index 5 becomes 0x05000000.
                                ifaceIndex = IPAddress.HostToNetworkOrder(IPv4Properties.Index);
                                sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, ifaceIndex);
                                // A TTL left at 0 keeps multicast datagrams on the local host.
                                sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, TTL);
                            }
                        }
                    }
                }
            }

            IPEndPoint hostEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            // The first datagram goes out at once. A SendAsync that throws ends the loop and
            // faults the task.
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    OnLog("Cancel Task");
                    break;
                }
                
                // The awaits keep the caller's context, so Receive and Log are raised on the thread
                // that called Send.
                int bytes = await sender.SendAsync(data, data.Length, hostEndPoint);
                // Receive carries the text that was just sent, not anything received.
                OnReceive(Encoding.UTF8.GetString(data));
                // The second value is the byte count returned by SendAsync.
                OnLog(string.Format("{0} Packet Send, Hz -> {1}",DateTime.Now.ToString("HH:mm:ss.fff"),bytes));

                // Waits out the one-second interval without blocking the thread.
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// One-shot send on a new client, with no local bind and no TTL. A bad address or a failed
        /// send faults the returned task.
        /// </summary>
        public static async Task SendData(string data, string IpAddress, int Port)
        {
            using UdpClient sender = new UdpClient();
            IPEndPoint hostEndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), Port);

            byte[] sendBytes = Encoding.UTF8.GetBytes(data);
            
            await sender.SendAsync(sendBytes, sendBytes.Length, hostEndPoint);
        }

        public static async Task SendData(byte[] sendBytes, string IpAddress, int Port)
        {
            using UdpClient sender = new UdpClient();
            IPEndPoint hostEndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), Port);

            await sender.SendAsync(sendBytes, sendBytes.Length, hostEndPoint);
        }

        public static bool isValid(string ip)
        {
            // https://stackoverflow.com/questions/11412956/what-is-the-best-way-to-validate-ip-address
            bool isValid = false;
            isValid = System.Text.RegularExpressions.Regex.IsMatch(ip, @"^([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])$");
            return isValid;
        }

        protected virtual void OnReceive(string value)
        {
            EventHandler<string> handler = this.Receive;
            if (handler != null)
                handler(this, value);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the handler has run on the application's UI thread.
        /// </summary>
        protected virtual void OnReceiveThreadSave(string value)
        {
            EventHandler<string> handler = this.ReceiveThreadSave;
            if (handler != null)
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    handler(this, value);
                }));
        }
        
        /// <summary>
        /// As the IProgress implementation, it passes the reported text straight to Log.
        /// </summary>
        public void Report(string value)
        {
            if (this.Log != null)
                this.Log(this, value);
        }

        protected virtual void OnLog(string info)
        {
            EventHandler<string> handler = this.Log;
            if (handler != null)
                handler(this, info);
        }
    }
}
