namespace Network
{
    /// <summary>
    /// One received message as the listener views list it.
    /// </summary>
    public struct ListBoxInputStruct
    {
        public string Timestamp { get; set; }
        public string IpSend { get; set; }
        public string PortList { get; set; }
        public string Data { get; set; }
        public int Length { get; set; }
    }
}
