/*
 * Holds scanner options as bindable properties: boolean switches, an int MaxScan and two ushort
 * values, Userdefined1 and Userdefined2. Each setter stores the value and then raises
 * PropertyChanged through ViewModelBase.OnChanged under its own property name, even when the value
 * is unchanged. A bound view therefore refreshes on every assignment.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;

namespace Network
{
    internal class SettingIPScanner : ViewModelBase
    {
        private bool _pingEnable;
        private bool _fastScanEnable;
        private int _maxScan;

        private bool _MacEnable;
        private bool _httpEnable;
        private bool _httpsEnable;
        private bool _rtspEnable;
        private bool _nameEnable;
        private bool _userdefined1Enable;
        private bool _userdefined2Enable;
        /// <summary>
        /// As ushort these hold 0 to 65535; an int must be cast in, and unchecked casting wraps, so
        /// 70000 becomes 4464.
        /// </summary>
        private ushort _userdefined1;
        private ushort _userdefined2;
        public bool PingEnable
        {
            get { return _pingEnable; }
            set
            {
                _pingEnable = value;
                // CallerMemberName supplies "PingEnable" here, and every other setter likewise
                // gets its own name without passing a string.
                OnChanged();
            }
        }
        public bool FastScanEnable
        {
            get { return _fastScanEnable; }
            set
            {
                _fastScanEnable = value;
                OnChanged();
            }
        }
        /// <summary>
        /// There is no range check, so zero or negative values are stored and announced as given.
        /// </summary>
        public int MaxScan
        {
            get { return _maxScan; }
            set
            {
                _maxScan = value;
                OnChanged();
            }
        }

        public bool MacEnable
        {
            get { return _MacEnable; }
            set
            {
                _MacEnable = value;
                OnChanged();
            }
        }
        public bool HttpEnable
        {
            get { return _httpEnable; }
            set
            {
                _httpEnable = value;
                OnChanged();
            }
        }
        public bool HttpsEnable
        {
            get { return _httpsEnable; }
            set
            {
                _httpsEnable = value;
                OnChanged();
            }
        }
        public bool RtspEnable
        {
            get { return _rtspEnable; }
            set
            {
                _rtspEnable = value;
                OnChanged();
            }
        }
        public bool NameEnable
        {
            get { return _nameEnable; }
            set
            {
                _nameEnable = value;
                OnChanged();
            }
        }
        public bool Userdefined1Enable
        {
            get { return _userdefined1Enable; }
            set
            {
                _userdefined1Enable = value;
                OnChanged();
            }
        }
        public bool Userdefined2Enable
        {
            get { return _userdefined2Enable; }
            set
            {
                _userdefined2Enable = value;
                OnChanged();
            }
        }
        public ushort Userdefined1
        {
            get { return _userdefined1; }
            set
            {
                _userdefined1 = value;
                OnChanged();
            }
        }
        public ushort Userdefined2
        {
            get { return _userdefined2; }
            set
            {
                _userdefined2 = value;
                OnChanged();
            }
        }
        /// <summary>
        /// Defaults are every switch on, MaxScan 1 and both Userdefined values 0. Each assignment
        /// goes through a setter and raises PropertyChanged, but no handler can be attached yet
        /// during construction.
        /// </summary>
        public SettingIPScanner()
        {
            PingEnable = true;
            FastScanEnable = true;
            MaxScan = 1;

            MacEnable = true;
            HttpEnable = true;
            HttpsEnable = true;
            RtspEnable =  true;
            NameEnable = true;
            Userdefined1Enable = true;
            Userdefined2Enable = true;
            Userdefined1 = 0;
            Userdefined2 = 0;
        }
    }
}
