namespace Network
{
    /// <summary>
    /// A network adapter and its IPv4 address, shown as the address.
    /// </summary>
    class NetworkInterfaceItem
    {
        public string Name { get; }

        public string IPv4 { get; }

        public NetworkInterfaceItem(string name, string iPv4)
        {
            Name = name;
            IPv4 = iPv4;
        }

        public override string ToString()
        {
            return IPv4;
        }
    }
}
