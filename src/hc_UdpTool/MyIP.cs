using System.Linq;

namespace hc_UdpTool
{
    static class MyIP
    {
        /// <summary>
        /// The address as typed, without the leading zeros TextBox_LostFocus pads in:
        /// "192.168.01.05" gives "192.168.1.5". Parts that are not numbers stay as they are.
        /// </summary>
        public static string UserValue2IP(string text)
        {
            return string.Join(".", text.Trim().Split('.').Select(part => int.TryParse(part, out int number) ? number.ToString() : part));
        }
    }
}
