using System.Windows;

namespace hc_UdpTool.Dictionary
{
    /// <summary>
    /// Interaction logic for ShowIcon.xaml
    /// </summary>
    public partial class ShowIcon : Window
    {
        /// <summary>
        /// The window only loads its XAML, which holds an empty grid.
        /// </summary>
        public ShowIcon()
        {
            InitializeComponent();
        }
    }
}
