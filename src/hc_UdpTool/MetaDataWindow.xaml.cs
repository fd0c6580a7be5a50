using System.Windows;

namespace hc_UdpTool
{
    /// <summary>
    /// Shows the name that GroupAddressWindow sets as the DataContext.
    /// </summary>
    public partial class MetaDataWindow : Window
    {
        public MetaDataWindow()
        {
            InitializeComponent();
        }
    }
}
