/*
 * Offers text checks for IPv4 and dotted group addresses, and builds address snapshots of the
 * machine's network adapters. GetNetworkInterface lazily walks every adapter the system reports
 * and skips those without any unicast IPv4 or IPv6 address. For each remaining adapter it yields
 * one NetworkInterfaceInfo with its first addresses, MAC text and an IPv4 mask. GetSubnetMask runs
 * its own separate scan and returns the mask of the adapter address equal to the given IPv4
 * address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace hc_UdpTool.Helper
{
    class Validate
    {
        /// <summary>
        /// Accepts only text without spaces that IPAddress parses as IPv4 or IPv6 and that contains
        /// exactly three dots.
        /// </summary>
        public static bool IpAddressTxt(string txt)
        {
            // A null txt throws at the first Contains. The dot count is needed because
            // IPAddress.TryParse also accepts shortened IPv4 forms such as 1.2.3. An IPv6 text
            // with an embedded IPv4 part has three dots and passes.
            return txt.Contains('.') && !txt.Contains(' ')
                   && IPAddress.TryParse(txt, out IPAddress _)
                   && ((IPAddress.Parse(txt).AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                   || IPAddress.Parse(txt).AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                   && new string(txt.Where(a => a == '.').ToArray()).Length == 3
                   && new string(txt.Split('.')[0].Where(a => a == '.').ToArray()).Length == 0;
        }

        public static bool KnxGroupAddressTxt(string txt)
        {
            // RemoveEmptyEntries drops empty segments, so 1..2 yields two parts and fails, while
            // 1.2.3 passes. The parts are not checked to be numbers, so a.b.c also passes.
            var strIdx = txt.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return strIdx.Length == 3
                   && new string(txt.Where(a => a == '.').ToArray()).Length == 2
                   && !txt.Contains(" ");
        }
    }
    /// <summary>
    /// Получение информации о сетевом интерфейсе
    /// </summary>
    class NetworkInterfaceInfo
    {
        #region Свойства
        /// <summary>
        /// имя сетевого адаптера
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// описание сетевого адаптера 
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Интерфейс Ip индекса
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// IPv4 интерфейса
        /// </summary>
        public string IPv4 { get; set; }
        /// <summary>
        /// Список IPv4 интерфейса
        /// </summary>
        public List<string> IPv4List { get; set; }
        /// <summary>
        /// IPv6
        /// </summary>
        public string IPv6 { get; set; }
        /// <summary>
        /// Многоадресная рассылка интерфейса
        /// </summary>
        public List<string> Multicast { get; set; }
        /// <summary>
        /// MAC адрес
        /// </summary>
        public string PhysicalAddress { get; set; }
        /// <summary>
        /// Маска подсети
        /// </summary>
        public string SubnetMask { get; set; }
        #endregion

        /// <summary>
        /// This is an iterator: nothing is read until enumeration starts, and each new enumeration
        /// queries the adapters again. Index and Multicast are never set here and keep their
        /// default values.
        /// </summary>
        public static IEnumerable<NetworkInterfaceInfo> GetNetworkInterface()
        {
            // 获取系统的所有  网络接口
            System.Net.NetworkInformation.NetworkInterface[] nic =
                System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (System.Net.NetworkInformation.NetworkInterface network in nic)
            {
                var networkInterfaceInfo = new NetworkInterfaceInfo();

                #region 获取IP地址
                // Starting from empty strings lets the first-address checks below and the skip
                // test further down work.
                networkInterfaceInfo.IPv4 = string.Empty;
                networkInterfaceInfo.IPv4List = new List<string>();
                networkInterfaceInfo.IPv6 = string.Empty;
                foreach (var ipa in network.GetIPProperties().UnicastAddresses)
                {
                    switch (ipa.Address.AddressFamily)
                    {
                        // IPv4 keeps the first IPv4 address seen, and IPv4List collects all of
                        // them in the order the adapter reports them.
                        case System.Net.Sockets.AddressFamily.InterNetwork:
                            //IPv4
                            if(string.IsNullOrEmpty(networkInterfaceInfo.IPv4))
                                networkInterfaceInfo.IPv4 = ipa.Address.ToString();
                            networkInterfaceInfo.IPv4List.Add(ipa.Address.ToString());
                            break;
                        // Only the first IPv6 address is kept; no list is built for IPv6.
                        case System.Net.Sockets.AddressFamily.InterNetworkV6:
                            //IPv6
                            if (string.IsNullOrEmpty(networkInterfaceInfo.IPv6))
                                networkInterfaceInfo.IPv6 = ipa.Address.ToString();
                            break;
                        default:
                            break;
                    }
                }
                #endregion

                // Adapters that have neither kind of unicast address are left out of the result.
                if (networkInterfaceInfo.IPv4 == string.Empty && networkInterfaceInfo.IPv6 == string.Empty)
                {
                    continue;
                }
                
                #region 名 描述
                networkInterfaceInfo.Name = network.Name;
                networkInterfaceInfo.Description = network.Description;
                #endregion

                #region 获取物理地址
                networkInterfaceInfo.PhysicalAddress = network.GetPhysicalAddress().ToString();
                #endregion

                #region 获取子网掩码
                IPAddress submask = null;
                // Each IPv4 entry overwrites submask, so the mask of the last IPv4 address is
                // kept. That mask may belong to a different address than the one stored in IPv4.
                foreach (var ext in network.GetIPProperties().UnicastAddresses)
                {
                    if (ext.Address.AddressFamily.ToString() == "InterNetwork")
                    {
                        submask = ext.IPv4Mask;
                    }
                }
                // An adapter without IPv4 addresses, or whose IPv4Mask is null, gets an empty
                // string.
                networkInterfaceInfo.SubnetMask = submask?.ToString() ?? string.Empty;
                #endregion

                yield return networkInterfaceInfo;
            }
        }
        /// <summary>
        /// 获取子网掩码IPV4地址
        /// </summary>
        /// <param name="address">ip地址</param>
        /// <returns></returns>
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            // Returns the mask of the first adapter address that equals the argument. An IPv6
            // argument never passes the IPv4 filter, so it ends in the ArgumentException, as does
            // any address not assigned to this machine.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }
    }
}
