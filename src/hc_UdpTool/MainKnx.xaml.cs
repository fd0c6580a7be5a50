/*
 * Hosts a KNX panel whose import button reads the datapoint types, passes them to the ESF import
 * and opens a GroupAddressWindow over the resulting group addresses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace hc_UdpTool
{
    public partial class MainKnx : UserControl
    {
        public MainKnx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the datapoint types, imports import.esf and shows the group addresses as a tree.
        /// </summary>
        private void btnImportEsf_Click(object sender, RoutedEventArgs e)
        {
            // An exception from reading, importing or opening the window is caught and logged, so
            // a failed import leaves the panel usable.
            try
            {
                var types = Knx.DPT.Reader.ReadTypes();
                var list = Knx.Import_esf_File.ImportData(types);
                new GroupAddressWindow(new GroupAddress(list)).Show();
                Log.Add("import.esf imported");
            }
            catch (System.Exception ex)
            {
                Log.AddCl("import.esf could not be imported: " + ex.Message);
            }
        }
    }
}
