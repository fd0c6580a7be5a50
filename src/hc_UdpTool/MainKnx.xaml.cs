using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace hc_UdpTool
{
    public partial class MainKnx : UserControl
    {
        /// <summary>
        /// The constructor only builds the XAML-defined tree; nothing else runs here.
        /// </summary>
        public MainKnx()
        {
            InitializeComponent();
        }
    }
}
