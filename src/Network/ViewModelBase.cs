/*
 * Base for bindable objects whose setters call OnChanged to raise PropertyChanged.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net.NetworkInformation;
using Network;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace Network
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument the compiler passes the calling member's name; ?. skips raising when
        /// nothing is subscribed.
        /// </summary>
        protected void OnChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
