using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace hc_UdpTool
{
    /// <summary>
    /// What the user answered in UCPopUpClean.
    /// </summary>
    public enum UCPopUpCopyCleanEnum
    {
        None,
        ClickOkPopUp,
        ClickCancelPopUp,
    }

    /// <summary>
    /// Confirm control placed as the child of a Popup. OK raises Click, so the view's handler
    /// cleans its list; Cancel cleans nothing. Both close the Popup.
    /// </summary>
    public partial class UCPopUpClean : UserControl
    {
        public UCPopUpCopyCleanEnum ErrorEnum { get; private set; }

        public event RoutedEventHandler Click;

        public UCPopUpClean()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ErrorEnum = UCPopUpCopyCleanEnum.ClickOkPopUp;
            Click?.Invoke(this, e);
            ClosePopup();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ErrorEnum = UCPopUpCopyCleanEnum.ClickCancelPopUp;
            ClosePopup();
        }

        private void ClosePopup()
        {
            if (Parent is Popup popup)
                popup.IsOpen = false;
        }
    }
}
