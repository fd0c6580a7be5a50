using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Network
{
   internal class ARP
   {
      [DllImport("iphlpapi.dll", ExactSpelling = true)]
      public static extern int SendARP(Int32 DestIP, Int32 SrcIP, [Out] byte[] pMacAddr, ref Int32 PhyAddrLen);

      /// <summary>
      /// Obtains the MAC address which corresponds to the given IP address by way of ARP request, when possible.
      /// </summary>
      /// <param name="ip">IP address.</param>
      public static string StartRequest(IPAddress ip)
      {
         string Mac_Str = string.Empty;

         byte[] macAddr = new byte[6];
         int macAddrLen = macAddr.Length;
         // Only the first four address bytes are read, in the network order SendARP expects;
         // macAddrLen comes back holding the length actually written.
         SendARP(BitConverter.ToInt32(ip.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen);

         for (int i = 0; i < macAddrLen; i++)
         {
            Mac_Str += macAddr[i].ToString("X2");
            if (i < macAddrLen - 1)
               Mac_Str += "-";
         }

         // An all-zero result yields null, while a zero length yields an empty string.
         if (Mac_Str.Replace("-", "").Contains("000000000000")) return null;
         return Mac_Str;
      }
   }
}
