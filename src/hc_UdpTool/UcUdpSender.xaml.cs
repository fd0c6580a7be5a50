/*
 * Sends the text of SendList as UDP datagrams to a typed address and port, through a chosen local
 * interface, from four independent slots. Each slot's button stores a snapshot of the text and
 * sends it once. If the slot's replay box is ticked, the button also starts the slot's own
 * DispatcherTimer, which resends the snapshot every interval. A Red button background means idle
 * and YellowGreen means sending. The ASCII and HEX radios set LastInputFormat, which decides how
 * every later send encodes the text, replays included.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace hc_UdpTool
{
    /// <summary>
    /// UcUdpSender.xaml 的交互逻辑
    /// </summary>
    public partial class UcUdpSender : UserControl
    {
        /// <summary>
        /// One sender serves all four slots and every timer tick; SendUDP and the start branch
        /// create it on first use.
        /// </summary>
        private Network.UdpSender udpsender;
        /// <summary>
        /// Set by CheckedRadio_SendFormat and read by SendUDP on each send, so changing the format
        /// also changes how running replays are encoded.
        /// </summary>
        private InputFormat LastInputFormat;

        /// <summary>
        /// One timer per slot. Each tick resends that slot's stored text, and ResetSendState stops
        /// all four.
        /// </summary>
        private DispatcherTimer timer1;
        private DispatcherTimer timer2;
        private DispatcherTimer timer3;
        private DispatcherTimer timer4;
        /// <summary>
        /// Text captured when a slot starts; replays keep sending it even if SendList changes
        /// afterwards.
        /// </summary>
        private string sendtxt1;
        private string sendtxt2;
        private string sendtxt3;
        private string sendtxt4;

        public UcUdpSender()
        {
            InitializeComponent();

            timer1 = new DispatcherTimer();
            timer1.Tick += Timer1_Tick;
            timer2 = new DispatcherTimer();
            timer2.Tick += Timer2_Tick;
            timer3 = new DispatcherTimer();
            timer3.Tick += Timer3_Tick;
            timer4 = new DispatcherTimer();
            timer4.Tick += Timer4_Tick;
            // One second is the starting replay interval. The timers are built above, so
            // txt_SenderReplay_Sec_TextChanged finds all four when it turns this text into their
            // Interval.
            txt_SenderReplay_Sec.Text = "1";

            // Red is the idle state Btn_Click_SenderSend compares with.
            Btn_Send1.Background = Brushes.Red;
            Btn_Send2.Background = Brushes.Red;
            Btn_Send3.Background = Brushes.Red;
            Btn_Send4.Background = Brushes.Red;

            // Item 0 stands for any interface; SendUDP passes null for it.
            ComboBox_SelectNetworkInterfaceSend.Items.Add("0.0.0.0");
            foreach (var networkInterface in Helper.NetworkInterfaceInfo.GetNetworkInterface().Where(item => item.IPv4 != string.Empty))
                ComboBox_SelectNetworkInterfaceSend.Items.Add(new Network.NetworkInterfaceItem(networkInterface.Name, networkInterface.IPv4));
            ComboBox_SelectNetworkInterfaceSend.SelectedIndex = 0;

            Radio_ASCII.IsChecked = true;
        }

        /// <summary>
        /// Returns when each send button's background equals its replay box's background. Otherwise
        /// the only effect is unticking Check_Replay1.
        /// </summary>
        private void ComboBox_SelectNetworkInterfaceSend_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Btn_Send1.Background == Check_Replay1.Background && Btn_Send2.Background == Check_Replay2.Background && Btn_Send3.Background == Check_Replay3.Background && Btn_Send4.Background == Check_Replay4.Background)//если не сработало только смена интерфейса
                return;
            Check_Replay1.IsChecked = false;
        }

        /// <summary>
        /// Starts or stops one slot, chosen by the button's Name. Starting needs non-empty address
        /// and port text, which is checked before anything else. Stopping any slot stops every
        /// replay timer.
        /// </summary>
        private void Btn_Click_SenderSend(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() != typeof(Button)) return;//точно кнопка понадобится

            Button btn_send = (Button)sender;

            if (txt_Sender_IPAddress.Text == "")
            {
                Log.AddCl("IP-address not defined, send aborted");
                txt_Sender_IPAddress.Focus();
                return;
            }

            if (txt_Sender_Port.Text == "")
            {
                Log.AddCl("Port not defined, send aborted");
                txt_Sender_Port.Focus();
                return;
            }

            // Red is the idle state, so this branch starts the slot; any other background means
            // stop.
            if (btn_send.Background == Brushes.Red)//сбросили флаг прекращения передачи
            {
                if (this.udpsender == null)
                {
                    this.udpsender = new Network.UdpSender();
                }
                Log.Add("started sending on IP: " + MyIP.UserValue2IP(txt_Sender_IPAddress.Text) + ":" + txt_Sender_Port.Text);

                // All four slots take their snapshot from the same SendList text. A Name other
                // than Btn_Send1 to Btn_Send4 only writes the log line above.
                switch (btn_send.Name)
                {
                    case "Btn_Send1":
                        //test text to send;
                        sendtxt1 = SendList.Text;

                        // The first datagram goes out at once; a started timer makes its first
                        // resend one interval later.
                        SendUDP(sendtxt1);
                        if (Check_Replay1.IsChecked == true)
                            timer1.Start();

                        btn_send.Background = Brushes.YellowGreen;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                        btnScanIconPlay1.Visibility = Visibility.Visible;
                        btnScanIconStop1.Visibility = Visibility.Collapsed;
                        break;

                    case "Btn_Send2":
                        //test text to send;
                        sendtxt2 = SendList.Text;

                        SendUDP(sendtxt2);
                        if (Check_Replay2.IsChecked == true)
                            timer2.Start();

                        btn_send.Background = Brushes.YellowGreen;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                        btnScanIconPlay2.Visibility = Visibility.Visible;
                        btnScanIconStop2.Visibility = Visibility.Collapsed;
                        break;

                    case "Btn_Send3":
                        //test text to send;
                        sendtxt3 = SendList.Text;

                        SendUDP(sendtxt3);
                        if (Check_Replay3.IsChecked == true)
                            timer3.Start();

                        btn_send.Background = Brushes.YellowGreen;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                        btnScanIconPlay3.Visibility = Visibility.Visible;
                        btnScanIconStop3.Visibility = Visibility.Collapsed;
                        break;

                    case "Btn_Send4":
                        //test text to send;
                        sendtxt4 = SendList.Text;

                        SendUDP(sendtxt4);
                        if (Check_Replay4.IsChecked == true)
                            timer4.Start();

                        btn_send.Background = Brushes.YellowGreen;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                        btnScanIconPlay4.Visibility = Visibility.Visible;
                        btnScanIconStop4.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            else//выставили флаг прекращения передачи
            {
                // Only the clicked button turns Red, but the icons of all four slots switch to
                // stopped, and every replay stops.
                ResetSendState();
                btn_send.Background = Brushes.Red;//подняли флаг, чтобы в производном окне знали, что +- новые ответы добавятся в List
                btnScanIconPlay1.Visibility = Visibility.Collapsed;
                btnScanIconStop1.Visibility = Visibility.Visible;
                btnScanIconPlay2.Visibility = Visibility.Collapsed;
                btnScanIconStop2.Visibility = Visibility.Visible;
                btnScanIconPlay3.Visibility = Visibility.Collapsed;
                btnScanIconStop3.Visibility = Visibility.Visible;
                btnScanIconPlay4.Visibility = Visibility.Collapsed;
                btnScanIconStop4.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sends one datagram using the current address, port, interface and format controls. A
        /// replay therefore also follows edits to those fields made while it runs.
        /// </summary>
        void SendUDP(string sendtxt)
        {
            if (udpsender == null)
            {
                udpsender = new Network.UdpSender();
            }
            try
            {
                // Index 0 is the wildcard entry and is passed as null; any other item is the
                // NetworkInterfaceItem added in the constructor.
                this.udpsender.Send(sendtxt, new Network.HexWay(LastInputFormat == InputFormat.ASCII), txt_Sender_IPAddress.Text, txt_Sender_Port.Text,
                    this.ComboBox_SelectNetworkInterfaceSend.SelectedIndex == 0 ? null : (Network.NetworkInterfaceItem)this.ComboBox_SelectNetworkInterfaceSend.SelectedItem);
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so a replay timer keeps ticking after a
                // failed send.
                Log.Add("send failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Parses pairs of hex digits, e.g. "0A1F" gives {0x0A, 0x1F}, and "" gives an empty array.
        /// Null when the text is not hex-digit pairs.
        /// </summary>
        public byte[] StringToByteArray(string hex)
        {
            return NetworkInterfaceItemNetCertification.StringToByteArray(hex);
        }

        /// <summary>
        /// Copies the whole current SendList text, not the stored slot snapshots.
        /// </summary>
        private void btn_Click_CopyList(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(SendList.Text);
            Log.Add("Messages were copied to Clipboard");
        }

        /// <summary>
        /// Serves both the clean button and its popup. Each call opens DeleteList, and only a
        /// UCPopUpClean sender reporting ClickOkPopUp empties SendList. Stored snapshots are kept,
        /// so running replays continue.
        /// </summary>
        private void btn_Click_CleanList(object sender, RoutedEventArgs e)
        {
            DeleteList.IsOpen = true;

            UCPopUpClean popup = sender as UCPopUpClean;

            if (popup != null && popup.ErrorEnum == UCPopUpCopyCleanEnum.ClickOkPopUp)
            {
                SendList.Text = "";

                Log.AddCl("Received message were cleaned");
            }
        }

        public bool OnlyHexInString(string test)
        {
            return true;
        }

        /// <summary>
        /// Whatever CheckBox raises this, only timer1 is started, and only while Btn_Send1 shows
        /// YellowGreen. Unticking has no effect here.
        /// </summary>
        private void Check_SenderReplay_Checked(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(CheckBox) && Btn_Send1.Background == Brushes.YellowGreen)
            {
                // Slot 1 is already sending, so ticking replay starts its timer.
                if (((CheckBox)sender).IsChecked == true)
                {
                    timer1.Start();
                }
            }
        }

        /// <summary>
        /// Unchecked events are ignored. The checked radio, identified by Name, sets
        /// LastInputFormat and converts the entries of ComboSendList1 to ComboSendList3.
        /// </summary>
        void CheckedRadio_SendFormat(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).IsChecked == false)
                return;
            if (sender.GetType() == typeof(RadioButton) && ((RadioButton)sender).Name == "Radio_ASCII")
            {
                LastInputFormat = InputFormat.ASCII;
                ComboboxItemToASCIIandHEX(ComboSendList1, true);
                ComboboxItemToASCIIandHEX(ComboSendList2, true);
                ComboboxItemToASCIIandHEX(ComboSendList3, true);
            }
            else if (sender.GetType() == typeof(RadioButton) && ((RadioButton)sender).Name == "Radio_HEX")
            {
                LastInputFormat = InputFormat.HEX;
                ComboboxItemToASCIIandHEX(ComboSendList1, false);
                ComboboxItemToASCIIandHEX(ComboSendList2, false);
                ComboboxItemToASCIIandHEX(ComboSendList3, false);
            }
        }

        /// <summary>
        /// Converts each entry of combo in place, from last to first. Every item must be a
        /// ComboBoxItem whose Content is a TextBlock, and its Tag tells an ordinary entry (0) from
        /// a line-end entry (1).
        /// </summary>
        void ComboboxItemToASCIIandHEX(ComboBox combo, bool ToAscII)
        {
            int counter = combo.Items.Count;
            if (1 > counter)
                return;

            for (; counter > 0; counter--)
            {
                // Convert.ToInt32 of a missing Tag gives 0, so an untagged item is handled as an
                // ordinary entry.
                if (Convert.ToInt32(((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Tag) == 0)
                {//0 - не CRLF
                    // Only entries whose text parses as hex-digit pairs are converted, in either
                    // direction; others stay as they are.
                    if (NetworkInterfaceItemNetCertification.StringToByteArray(((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text) != null)
                    {//двоичный и шестнадцатиричный
                        if (ToAscII == true)
                        {
                            ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text = NetworkInterfaceItemNetCertification.HexToASCII(((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text);
                        }
                        else
                        {
                            ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text = NetworkInterfaceItemNetCertification.ASCIIToHex(((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text);
                        }
                    }                    
                }
                else
                {//1 - CRLF
                    // Line-end entries that are empty or one of the four listed spellings become
                    // "0x0D0A" for ASCII and empty for HEX; any other text is left alone.
                    if (((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text == "" || "0x0D0A" == ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text || "0x0A0D" == ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text || "0d0a" == ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text || "0a0d" == ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text)
                    {
                        if (ToAscII == true)
                        {
                            ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text = "0x0D0A";
                        }
                        else
                        {
                            ((TextBlock)((ComboBoxItem)combo.Items[counter - 1]).Content).Text = "";
                        }
                    }                    
                }
            }

        }

        private void Changed_SendTxt(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The replay interval of all four slots, in seconds; text that is not a positive number
        /// keeps the last one.
        /// </summary>
        private void txt_SenderReplay_Sec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Parsing follows the current culture's number format. "2" sets a two-second interval
            // on all four timers, while "0", "-1" or "abc" are ignored.
            if (!double.TryParse(txt_SenderReplay_Sec.Text, out double seconds) || seconds <= 0)
                return;
            timer1.Interval = TimeSpan.FromSeconds(seconds);
            timer2.Interval = TimeSpan.FromSeconds(seconds);
            timer3.Interval = TimeSpan.FromSeconds(seconds);
            timer4.Interval = TimeSpan.FromSeconds(seconds);
        }

        private void click_Replay_Checked(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(CheckBox) && Btn_Send1.Background == Brushes.YellowGreen)
            {
                // Slot 1 is already sending, so ticking replay starts its timer.
                if (((CheckBox)sender).IsChecked == true)
                {
                    timer1.Start();
                }
            }
        }

        /// <summary>
        /// Each tick resends the snapshot taken when slot 1 started; the other three ticks work the
        /// same way for their own slots.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            SendUDP(sendtxt1);
        }

        private void Timer2_Tick(object sender, EventArgs e)
        {
            SendUDP(sendtxt2);
        }

        private void Timer3_Tick(object sender, EventArgs e)
        {
            SendUDP(sendtxt3);
        }

        private void Timer4_Tick(object sender, EventArgs e)
        {
            SendUDP(sendtxt4);
        }

        /// <summary>
        /// Stops all four replay timers; the stored snapshots and button colours are left to the
        /// caller.
        /// </summary>
        private void ResetSendState()
        {
            timer1.Stop();
            timer2.Stop();
            timer3.Stop();
            timer4.Stop();
        }
    }
}
