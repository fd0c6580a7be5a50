/*
 * Runs a UDP listener on a chosen local interface and port, optionally joined to a multicast
 * group. Each received datagram is listed with its time, sender, port, data and length. The start
 * button toggles the listener, and its background brush is the running flag tested by the button,
 * Dispose and the interface selector. Settings are gathered into a ListenerParamSet for
 * InitializeListener, and results arrive through ResultEvent into the collection bound to lstView.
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
using System.Windows.Threading;
using Network;

namespace hc_UdpTool
{
    /// <summary>
    /// UcUdpListener.xaml 的交互逻辑
    /// </summary>
    public partial class UcUdpListener : UserControl, IDisposable
    {
        /// <summary>
        /// Null while stopped; a start creates it, and a failed start or a stop sets it back to
        /// null.
        /// </summary>
        private Network.UdpServer udpserver;

        /// <summary>
        /// LightGray marks the start button idle and YellowGreen marks it running. Checks compare
        /// the button's Background with these brush objects by reference.
        /// </summary>
        Brush brushBtnDefault;
        Brush brushBtnActive;

        private bool MulticastEnable;

        public UcUdpListener()
        {
            InitializeComponent();

            brushBtnDefault = Brushes.LightGray;
            brushBtnActive = Brushes.YellowGreen;
            btnRecv_Start.Background = brushBtnDefault;

            lstView.ItemsSource = new ObservableCollection<Network.ListBoxInputStruct>();

            // 0.0.0.0 listens on every interface.
            ComboBox_SelectNetworkInterfaceReceiv.Items.Add("0.0.0.0");
            // Adds the IPv4 text of each interface that has one, after the wildcard entry at index
            // 0, which is selected by default.
            foreach (var networkInterface in Helper.NetworkInterfaceInfo.GetNetworkInterface().Where(item => item.IPv4 != string.Empty))
                ComboBox_SelectNetworkInterfaceReceiv.Items.Add(networkInterface.IPv4);
            ComboBox_SelectNetworkInterfaceReceiv.SelectedIndex = 0;
        }

        /// <summary>
        /// Toggles the listener. From idle, it locks the inputs, checks the multicast address,
        /// initializes and starts the listener and marks the button running. From running, it
        /// detaches handlers, stops and drops the listener and unlocks the inputs. Dispose and the
        /// interface selector call it with btnRecv_Start.
        /// </summary>
        private void btnRecv_Start_Click(object sender, RoutedEventArgs e)
        {
            Button button = ((Button)sender);

            if (button == null) return;//точно кнопка понадобится

            if ((btnRecv_Start.Background == brushBtnDefault))
            {
                StackRecvEnabled.IsEnabled = false;
                // Multicast, interface and receive settings are disabled while listening, and each
                // failure path enables all three again.
                CheckEnableMulticast.IsEnabled = false;
                StackRecvNetworkAdapter.IsEnabled = false;

                if (udpserver == null)
                {
                    udpserver = new Network.UdpServer(ComboBox_SelectNetworkInterfaceReceiv.Text);
                    udpserver.ResultEvent += new Network.UdpServer.ResultEventHandler(Server_ResultEvent);
                    udpserver.ErrorMsgEvent += new Network.UdpServer.ErrorMsgHandler(Server_ErrorMsgEvent);
                    udpserver.ListReset += new Network.BaseUdpTcpServer.EventListReset(Server_ListReset);

                    // The listen address comes from the interface selector and the port from the
                    // port box. With multicast on, the group is joined on that same listen port.
                    ListenerParamSet param = new ListenerParamSet();
                    param.SourceAddress = ComboBox_SelectNetworkInterfaceReceiv.Text;
                    // Port text that is not a number gives -1, which InitializeListener refuses, so
                    // the failure path below unlocks the inputs.
                    param.ListenPort = int.TryParse(txtRecevPort.Text, out int listenPort) ? listenPort : -1;
                    param.MulticastEnable = CheckEnableMulticast.IsChecked == true;
                    if (CheckEnableMulticast.IsChecked == true)
                    {
                        // An empty multicast address ends the start before InitializeListener,
                        // undoing the subscriptions and the disabled inputs.
                        if (ComboBoxtxtRecvMulticastAddress.Text == "")
                        {
                            Log.AddCl("multicast ip can't be empty");
                            MessageBox.Show("Need to set Multicast ip", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            udpserver.ResultEvent -= Server_ResultEvent;
                            udpserver.ErrorMsgEvent -= Server_ErrorMsgEvent;
                            udpserver.ListReset -= Server_ListReset;
                            udpserver = null;
                            StackRecvEnabled.IsEnabled = true;
                            StackRecvNetworkAdapter.IsEnabled = true;
                            CheckEnableMulticast.IsEnabled = true;
                            return;
                        }
                        param.MulticastAddress = ComboBoxtxtRecvMulticastAddress.Text;
                        param.MulticastPort = param.ListenPort;
                    }
                    // The fixed socket settings are no address reuse, a receive timeout of 1000, a
                    // send timeout of 5000, and 64 * 1024 = 65536 for both buffer sizes.
                    param.ReuseAddress = false;
                    param.ReceiveTimeout = 1000;
                    param.ReceiveBufferSize = 64 * 1024;
                    param.SendTimeout = 5000;
                    param.SendBufferSize = 64 * 1024;

                    // Start runs only after InitializeListener succeeds. On failure the listener
                    // is discarded, and since the button's background has not changed yet, the
                    // panel stays idle.
                    if (udpserver.InitializeListener(param) == false)//start to recv udp
                    {
                        Log.AddCl("can't start server on port" + txtRecevPort.Text);
                        MessageBox.Show("Can't open server on port " + txtRecevPort.Text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        udpserver.ResultEvent -= Server_ResultEvent;
                        udpserver.ErrorMsgEvent -= Server_ErrorMsgEvent;
                        udpserver.ListReset -= Server_ListReset;
                        udpserver = null;

                        StackRecvEnabled.IsEnabled = true;
                        StackRecvNetworkAdapter.IsEnabled = true;
                        CheckEnableMulticast.IsEnabled = true;
                        return;
                    }

                    udpserver.Start();
                    Log.AddCl("start server on port " + txtRecevPort.Text);
                }

                // Marking the button running is what makes the next click, Dispose and an
                // interface change treat the listener as started.
                button.Background = brushBtnActive;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List

                if (udpserver != null)
                {
                    btnScanIconPlay.Visibility = Visibility.Visible;
                    btnScanIconStop.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (udpserver != null)
                {
                    // Handlers come off before Stop, so nothing raised during shutdown reaches
                    // this control.
                    udpserver.ResultEvent -= Server_ResultEvent;
                    udpserver.ErrorMsgEvent -= Server_ErrorMsgEvent;
                    udpserver.ListReset -= Server_ListReset;

                    udpserver.Stop();
                    udpserver = null;
                    GC.Collect();
                }
                Log.Add("stop udp server");

                button.Background = brushBtnDefault;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                btnScanIconPlay.Visibility = Visibility.Collapsed;
                btnScanIconStop.Visibility = Visibility.Visible;

                StackRecvEnabled.IsEnabled = true;
                CheckEnableMulticast.IsEnabled = true;
                StackRecvNetworkAdapter.IsEnabled = true;
            }
        }



        #region Btn Clean/Copy List
        /// <summary>
        /// Serves both the clean button and its confirmation popup. Each call opens DeleteRecvList,
        /// and only a UCPopUpClean sender reporting ClickOkPopUp empties the list.
        /// </summary>
        private void btn_Click_CleanList(object sender, RoutedEventArgs e)
        {
            DeleteRecvList.IsOpen = true;

            UCPopUpClean popup = sender as UCPopUpClean;

            if (popup != null && popup.ErrorEnum == UCPopUpCopyCleanEnum.ClickOkPopUp)
            {
                // A new empty collection replaces the old one. Server_ResultEvent reads
                // ItemsSource on every datagram, so later results land in the new list.
                lstView.ItemsSource = new ObservableCollection<Network.ListBoxInputStruct>();
                lstView.Items.Refresh();
                Log.Add("List Received message were cleaned");
            }
        }

        /// <summary>
        /// Copies one tab-separated line per datagram, in list order: time, sender, "Port: " and
        /// the port, data, then "Length: " and the byte count after three tabs.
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
        /// While idle nothing happens. While running, two toggles apply the change: the first stops
        /// the listener, and the second builds a new one from the current control values.
        /// </summary>
        private void ComboBox_SelectNetworkInterfaceReceiv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((brushBtnDefault == btnRecv_Start.Background))//если не сработало только смена интерфейса
                return;
            btnRecv_Start_Click(btnRecv_Start, new RoutedEventArgs());
            btnRecv_Start_Click(btnRecv_Start, new RoutedEventArgs());
        }

        /// <summary>
        /// Stops the listener with one toggle, but only while the button shows the running brush.
        /// </summary>
        public void Dispose()
        {
            if (brushBtnDefault == btnRecv_Start.Background) return;
            btnRecv_Start_Click(btnRecv_Start, new RoutedEventArgs());
        }

        #region Validate TextBox

        /// <summary>
        /// Acts only on text with exactly three dot-separated parts. It clamps each part that
        /// parses as an integer: the first two to 0..15 and the third to 0..255, so "20.3.300"
        /// becomes "15.3.255". The caret is put back where it was.
        /// </summary>
        void TextBox_Validation_KnxAdress(object sender, TextChangedEventArgs e)
        {
            int location = ((TextBox)sender).CaretIndex;
            string[] valueRBG = ((TextBox)sender).Text.Trim().Split('.');
            if (valueRBG.Length != 3) return;
            int result;
            if (int.TryParse(valueRBG[0], out result))
            {
                if (result < 0) valueRBG[0] = "0";
                if (result > 15) valueRBG[0] = "15";
            }
            if (int.TryParse(valueRBG[1], out result))
            {
                if (result < 0) valueRBG[1] = "0";
                if (result > 15) valueRBG[1] = "15";
            }
            if (int.TryParse(valueRBG[2], out result))
            {
                if (result < 0) valueRBG[2] = "0";
                if (result > 255) valueRBG[2] = "255";
            }
            ((TextBox)sender).Text = string.Join(".", valueRBG);
            ((TextBox)sender).CaretIndex = location;
        }

        /// <summary>
        /// Clamps each dot-separated integer part to 0..255 and leaves parts that are not numbers
        /// as typed, so "300.-4.x" becomes "255.0.x".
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

        private void CheckBox_Multicast_Click(object sender, RoutedEventArgs e)
        {
        }

        #region copyTextBlock, clean_CloseBtn
        /// <summary>
        /// Copies the text of the right-clicked element, but only when its exact type is TextBlock.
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

        /// <summary>
        /// Closes the popup found as the parent of the Grid that holds btnRecvCopyList. The casts
        /// need that exact Popup, Grid and button nesting.
        /// </summary>
        private void btn_Close(object sender, MouseButtonEventArgs e)
        {
            ((Popup)((Grid)btnRecvCopyList.Parent).Parent).IsOpen = false;
        }
        #endregion

        /// <summary>
        /// Adds one row per datagram to whatever collection lstView is bound to at that moment,
        /// with local time to the millisecond and the port text shown then.
        /// </summary>
        private void Server_ResultEvent(object sender, Network.UdpServer.ResultEventArgs e)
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

        private void Server_ErrorMsgEvent(object sender, string e)
        {
            Log.Add(e);
        }

        private void Server_ListReset()
        {
        }
    }
}
