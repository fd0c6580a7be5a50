/*
 * Plain settable values with no checks: until a caller sets them, the strings are null, the
 * numbers zero and the flags false.
 */
namespace Network
{
    /// <summary>
    /// The socket settings UdpServer.InitializeListener opens its socket with.
    /// </summary>
    class ListenerParamSet
    {
        public string SourceAddress { get; set; }
        public int ListenPort { get; set; }
        /// <summary>
        /// The class does not tie MulticastAddress and MulticastPort to this flag; they keep
        /// whatever was set.
        /// </summary>
        public bool MulticastEnable { get; set; }
        public string MulticastAddress { get; set; }
        public int MulticastPort { get; set; }
        public bool ReuseAddress { get; set; }
        public int ReceiveTimeout { get; set; }
        public int ReceiveBufferSize { get; set; }
        public int SendTimeout { get; set; }
        public int SendBufferSize { get; set; }
    }
}
