/*
 * Binds the log list to the shared Log.Lines when the window is built, and disposes both listener
 * views when it closes.
 */
using System.ComponentModel;
using System.Windows;

namespace hc_UdpTool
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Lines is an ObservableCollection, so each later Log.Add shows up in the list without
            // further code.
            lstLog.ItemsSource = Log.Lines;
        }

        /// <summary>
        /// Stops the listeners that are still running.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ucUdpListener.Dispose();
            ucTcpListener.Dispose();
        }
    }
}
