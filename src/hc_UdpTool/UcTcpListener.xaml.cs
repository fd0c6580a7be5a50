/*
 * Runs a TCP server on a chosen local interface and port and answers clients with a reply built
 * from text, hex digits or a file. Each received message is listed with its time, sender, port,
 * data and length. The start button toggles the server, and its background brush doubles as the
 * running flag that the button, Dispose and the interface selector all test. Results arrive
 * through ResultEvent into the collection bound to lstView, which the copy and clean actions then
 * read or replace.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace hc_UdpTool
{
    /// <summary>
    /// UcTcpListener.xaml 的交互逻辑
    /// </summary>
    public partial class UcTcpListener : UserControl, IDisposable
    {
        /// <summary>
        /// Null while stopped; btnRecv_Start_Click creates it on start and sets it back to null on
        /// a failed start or a stop.
        /// </summary>
        private Network.TcpServer server;

        /// <summary>
        /// The two brushes mark the start button as idle (LightGray) or running (YellowGreen).
        /// State checks compare the button's Background with these objects by reference.
        /// </summary>
        Brush brushBtnDefault;
        Brush brushBtnActive;

        public UcTcpListener()
        {
            InitializeComponent();

            brushBtnDefault = Brushes.LightGray;
            brushBtnActive = Brushes.YellowGreen;
            btnRecv_Start.Background = brushBtnDefault;

            lstView.ItemsSource = new ObservableCollection<Network.ListBoxInputStruct>();

            // 0.0.0.0 listens on every interface.
            ComboBox_SelectNetworkInterfaceReceiv.Items.Add("0.0.0.0");
            // Adds the IPv4 text of each interface that has one, after the wildcard entry, which
            // stays at index 0 and is selected by default.
            foreach (var networkInterface in Helper.NetworkInterfaceInfo.GetNetworkInterface().Where(item => item.IPv4 != string.Empty))
                ComboBox_SelectNetworkInterfaceReceiv.Items.Add(networkInterface.IPv4);
            ComboBox_SelectNetworkInterfaceReceiv.SelectedIndex = 0;

            Radio_ASCII_Response.IsChecked = true;
        }

        /// <summary>
        /// The reply bytes for the chosen format: ASCII the text, HEX its hex-digit pairs, File
        /// the bytes of the file named in txtResponseFile. A reply that can't be made is logged
        /// and left empty.
        /// </summary>
        private byte[] FormatResponse()
        {
            try
            {
                // File mode reads the path in txtResponseFile as it stands. btnFile_Select_Click
                // stores only a file name there, which is then resolved against the process's
                // current directory.
                if (Radio_File_Response.IsChecked == true)
                    return File.ReadAllBytes(txtResponseFile.Text);
                // HexWay receives true for ASCII and false for HEX, so a checked HEX radio selects
                // hex-digit parsing.
                return new Network.HexWay(Radio_HEX_Response.IsChecked != true).GetBytes(txtResponseTxt.Text);
            }
            catch (Exception ex)
            {
                Log.Add("reply can't be made: " + ex.Message);
                return new byte[0];
            }
        }

        /// <summary>
        /// Toggles the server. From idle, it locks the inputs, builds and starts the server and
        /// marks the button running. From running, it detaches the handlers, stops and drops the
        /// server and unlocks the inputs. Dispose and the interface selector reuse it by calling it
        /// with btnRecv_Start.
        /// </summary>
        private void btnRecv_Start_Click(object sender, RoutedEventArgs e)
        {
            Button button = ((Button)sender);

            if (button == null) return;//точно кнопка понадобится

            if ((btnRecv_Start.Background == brushBtnDefault))
            {
                // The receive settings stay disabled while the server runs, and every failure path
                // below enables them again.
                StackRecvEnabled.IsEnabled = false;
                StackRecvNetworkAdapter.IsEnabled = false;

                if (server == null)
                {
                    // Port text that is not a number gives -1, which RestartTcpServer refuses, so the
                    // failure path below unlocks the inputs.
                    server = new Network.TcpServer(ComboBox_SelectNetworkInterfaceReceiv.Text, int.TryParse(txtRecevPort.Text, out int listenPort) ? listenPort : -1, FormatResponse());
                    // The reply bytes are fixed when the server is built, so a reply edited while
                    // it runs is used only after a stop and a new start. Handlers are attached
                    // here and detached on every path that drops the server.
                    server.ResultEvent += new Network.TcpServer.ResultEventHandler(Server_ResultEvent);
                    server.ErrorMsgEvent += new Network.TcpServer.ErrorMsgHandler(Server_ErrorMsgEvent);
                    server.ListReset += new Network.BaseUdpTcpServer.EventListReset(Server_ListReset);

                    if (server.RestartTcpServer() == false)//start to recv tcp
                    {
                        Log.AddCl("can't start server on port" + txtRecevPort.Text);
                        MessageBox.Show("Can't open server on port " + txtRecevPort.Text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        // A failed start detaches the handlers and discards the server. The
                        // button's background has not changed yet, so the panel stays idle.
                        server.ResultEvent -= Server_ResultEvent;
                        server.ErrorMsgEvent -= Server_ErrorMsgEvent;
                        server.ListReset -= Server_ListReset;
                        server = null;

                        StackRecvEnabled.IsEnabled = true;
                        StackRecvNetworkAdapter.IsEnabled = true;
                        return;
                    }

                    // Start runs only after RestartTcpServer has reported success.
                    server.Start();
                    Log.AddCl("start server on port " + txtRecevPort.Text);
                }

                // Marking the button running is what makes the next click, Dispose and an
                // interface change treat the server as started.
                button.Background = brushBtnActive;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List

                if (server != null)
                {
                    btnScanIconPlay.Visibility = Visibility.Visible;
                    btnScanIconStop.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (server != null)
                {
                    // Handlers come off before Stop, so nothing raised during shutdown reaches
                    // this control.
                    server.ResultEvent -= Server_ResultEvent;
                    server.ErrorMsgEvent -= Server_ErrorMsgEvent;
                    server.ListReset -= Server_ListReset;

                    server.Stop();
                    server = null;
                    GC.Collect();
                }
                Log.Add("stop tcp server");

                button.Background = brushBtnDefault;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                btnScanIconPlay.Visibility = Visibility.Collapsed;
                btnScanIconStop.Visibility = Visibility.Visible;

                StackRecvEnabled.IsEnabled = true;
                StackRecvNetworkAdapter.IsEnabled = true;
            }
        }

        #region Btn Clean/Copy List
        /// <summary>
        /// Serves both the clean button and its confirmation popup. Each call opens DeleteRecvList,
        /// and only a call whose sender is a UCPopUpClean reporting ClickOkPopUp empties the list.
        /// </summary>
        private void btn_Click_CleanList(object sender, RoutedEventArgs e)
        {
            DeleteRecvList.IsOpen = true;

            UCPopUpClean popup = sender as UCPopUpClean;

            if (popup != null && popup.ErrorEnum == UCPopUpCopyCleanEnum.ClickOkPopUp)
            {
                // A new empty collection replaces the old one. Server_ResultEvent reads
                // ItemsSource on each message, so later results go into the new list.
                lstView.ItemsSource = new ObservableCollection<Network.ListBoxInputStruct>();
                lstView.Items.Refresh();
                Log.Add("List Received message were cleaned");
            }
        }

        /// <summary>
        /// Copies one line per received message, in list order: time, sender, "Port: " and the
        /// port, data, then "Length: " and the byte count. Tabs separate the fields, with three
        /// tabs before the length.
        /// </summary>
        private void btn_Click_CopyList(object sender, RoutedEventArgs e)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            foreach (Network.ListBoxInputStruct item in lstView.ItemsSource as ObservableCollection<Network.ListBoxInputStruct>)
            {
                writer.WriteLine(item.Timestamp + "\t" + item.IpSend + "\t" + "Port: " + item.PortList + "\t" + item.Data + "\t\t\t" + "Length: " + item.Length);
            }
            Clipboard.SetText(writer.ToString());
            Log.Add("Messages were copied to Clipboard");
        }
        #endregion

        /// <summary>
        /// Stops the server by running the toggle once, but only while the button shows the running
        /// brush; an idle panel is left alone.
        /// </summary>
        public void Dispose()
        {
            if (brushBtnDefault == btnRecv_Start.Background) return;
            btnRecv_Start_Click(btnRecv_Start, new RoutedEventArgs());
        }

        #region copyTextBlock
        /// <summary>
        /// Copies the text of the right-clicked element, acting only when its exact type is
        /// TextBlock and not a subclass.
        /// </summary>
        void TextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(TextBlock))
            {
                TextBlock searchText = sender as TextBlock;
                if (searchText == null) return;

                Clipboard.SetText(searchText.Text);
                Log.AddCl("Text copied to Clipboard");
            }
        }
        #endregion
        /// <summary>
        /// Closes the popup that holds btnRecvCopyList, found as the parent of the button's parent
        /// Grid. The casts need exactly that Popup, Grid and button nesting.
        /// </summary>
        private void btn_Close(object sender, MouseButtonEventArgs e)
        {
            ((Popup)((Grid)btnRecvCopyList.Parent).Parent).IsOpen = false;
        }
        #region Validate TextBox

        /// <summary>
        /// Clamps each dot-separated part that parses as an integer to 0..255 and leaves other
        /// parts as typed, so "300.-4.x" becomes "255.0.x". The caret position is read before the
        /// text is replaced and set again afterwards.
        /// </summary>
        void TextBox_Validation_IpAdress(object sender, TextChangedEventArgs e)
        {
            int location = ((TextBox)sender).CaretIndex;
            string[] valueRBG = ((TextBox)sender).Text.Trim().Split('.');
            int result;
            for (int i = 0; i < valueRBG.Length; i++)
            {
                if (int.TryParse(valueRBG[i], out result))
                {
                    if (result < 0) valueRBG[i] = "0";
                    if (result > 255) valueRBG[i] = "255";
                }
            }
            ((TextBox)sender).Text = string.Join(".", valueRBG);
            ((TextBox)sender).CaretIndex = location;
        }

        void TextBox_LostFocus(object sender, RoutedEventArgs e) //fix for lose foucs
        {
            if (((TextBox)sender).Text.EndsWith(".") == true)
            {
                ((TextBox)sender).Text = ((TextBox)sender).Text.Substring(0, ((TextBox)sender).Text.Length - 1);
            }

            for (int i = 0; i < (((TextBox)sender).Text.Length / 3 + 1); i++)
            {
                if (((TextBox)sender).Text.Length > 3 * i && ((TextBox)sender).Text.Split('.').Length > i)
                {
                    if (((TextBox)sender).Text.Split('.')[i].Length == 1)
                    {
                        ((TextBox)sender).Text = string.Join(".", ((TextBox)sender).Text.Split('.').Select((part, index) => index == i ? "0" + part : part));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// While idle nothing happens. While running, a changed interface takes effect by toggling
        /// twice: the first call stops the server, and the second builds a new one from the current
        /// control values.
        /// </summary>
        private void ComboBox_SelectNetworkInterfaceReceiv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((brushBtnDefault == btnRecv_Start.Background))//если не сработало только смена интерфейса
                return;
            btnRecv_Start_Click(btnRecv_Start, new RoutedEventArgs());
            btnRecv_Start_Click(btnRecv_Start, new RoutedEventArgs());
        }

        /// <summary>
        /// ASCII and HEX show the text reply box. File shows the file name box and its picker
        /// button and hides the text box. Only the layout changes here, because FormatResponse
        /// reads the radio states when it runs.
        /// </summary>
        private void CheckedRadio_ResponseFormat(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton)) return;

            if (sender == this.Radio_ASCII_Response)
            {
                this.txtResponseTxt.BorderThickness = new Thickness(5, 3, 5, 3);
                this.txtResponseFile.BorderThickness = new Thickness(0, 0, 0, 3);

                btnFile_Select.Visibility = Visibility.Hidden;
                this.txtResponseTxt.Visibility = Visibility.Visible;
                this.txtResponseFile.Visibility = Visibility.Hidden;

            }
            else if (sender == this.Radio_HEX_Response)
            {
                this.txtResponseTxt.BorderThickness = new Thickness(5, 3, 5, 3);
                this.txtResponseFile.BorderThickness = new Thickness(0, 0, 0, 3);

                btnFile_Select.Visibility = Visibility.Hidden;
                this.txtResponseTxt.Visibility = Visibility.Visible;
                this.txtResponseFile.Visibility = Visibility.Hidden;
            }
            else if (sender == this.Radio_File_Response)
            {
                this.txtResponseTxt.BorderThickness = new Thickness(5, 3, 130, 3);
                this.txtResponseFile.BorderThickness = new Thickness(5, 3, 5, 3);
                btnFile_Select.Visibility = Visibility.Visible;
                this.txtResponseTxt.Visibility = Visibility.Hidden;
                this.txtResponseFile.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Shows an open-file dialog and puts only the chosen file's name, without its folder, into
        /// txtResponseFile. Cancelling leaves the box unchanged.
        /// </summary>
        private void btnFile_Select_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "Document";
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text Files (*.txt)|*.txt|All files (*.*)|*.*";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                txtResponseFile.Text = System.IO.Path.GetFileName(dlg.FileName);
            }
        }

        /// <summary>
        /// Adds one row per received message to whatever collection lstView is bound to at that
        /// moment. Each row is stamped with local time to the millisecond and the port text shown
        /// then.
        /// </summary>
        private void Server_ResultEvent(object sender, Network.TcpServer.ResultEventArgs e)
        {
            (lstView.ItemsSource as ObservableCollection<Network.ListBoxInputStruct>).Add(new Network.ListBoxInputStruct()
            {
                Timestamp = DateTime.Now.ToString("HH:mm:ss.fff"),
                IpSend = e.IPAddress,
                PortList = txtRecevPort.Text,
                Data = e.Data,
                Length = e.ByteData.Length,
            });
        }

        /// <summary>
        /// Server error text goes to the log unchanged.
        /// </summary>
        private void Server_ErrorMsgEvent(object sender, string e)
        {
            Log.Add(e);
        }

        private void Server_ListReset()
        {
        }

    }
}
