using System.Windows;

namespace hc_UdpTool
{
    public partial class App : Application
    {
    }
}
