/*
 * Holds the decoded fields of one KNX telegram as bindable properties for display. Each property
 * stores its value in a private field and then raises a change notification through ViewModelBase.
 * Nothing is parsed here: values come from outside, typically from the KnxHelper extractors, whose
 * integer results line up with the nested enums. No setter checks ranges, and none ties one field
 * to another.
 */
using hc_UdpTool;

namespace Knx
{
    /// <summary>
    /// Setters run no equality check, so assigning the current value still raises a notification.
    /// </summary>
    public class KnxDatagram: ViewModelBase
    {
        // HeaderLength
        int _headerLength;
        public int HeaderLength
        {
            get { return _headerLength; }
            // The string must match the property name exactly, or bound views never hear of the
            // change; the same holds for every setter below.
            set
            { _headerLength = value; RaisePropertyChanged("HeaderLength"); }
        }

        // KnxVersion
        string _knxVersion;
        public string KnxVersion
        {
            get { return _knxVersion; }
            set
            { _knxVersion = value; RaisePropertyChanged("KnxVersion"); }
        }

        // ServiceTypeIdentifier
        public enum ServiceTypeIdentifier
        {
            /// <summary>
            /// Service codes are two-byte values. Casting an int to this enum is unchecked, so an
            /// unlisted code can still be stored in Identifier.
            /// </summary>
            SEARCH_REQUEST = 0x0201,
            SEARCH_RESPONSE = 0x0202,
            DESCRIPTION_REQUEST = 0x0203,
            DESCRIPTION_RESPONSE = 0x0204,
            CONNECTION_REQUEST = 0x0205,
            CONNECTION_RESPONSE = 0x0206,
            CONNECTIONSTATE_REQUEST = 0x0207,
            CONNECTIONSTATE_RESPONSE = 0x0208,
            DISCONNECT_REQUEST = 0x0209,
            DISCONNECT_RESPONSE = 0x020A,
            TUNNEL_REQUEST = 0x0420,
            TUNNEL_RESPONSE = 0x0421,
            DEVICE_CONFIGURATION_REQUEST = 0x0310,
            DEVICE_CONFIGURATION_ACK = 0x0311,
            ROUTING_INDICATION = 0x0530,
        }
        ServiceTypeIdentifier _identifier;
        public ServiceTypeIdentifier Identifier
        {
            get { return _identifier; }
            set
            { _identifier = value; RaisePropertyChanged("Identifier"); }
        }

        // TotoalLength
        int _totalLength;
        /// <summary>
        /// The property name and the notification string share this spelling; rename both together
        /// or bindings stop updating.
        /// </summary>
        public int TotoalLength
        {
            get { return _totalLength; }
            set
            { _totalLength = value; RaisePropertyChanged("TotoalLength"); }
        }

        // MessageCode
        public enum DataMessageCode
        {
            /// <summary>
            /// Message codes fit in one byte, unlike the two-byte service identifiers above.
            /// </summary>
            L_RAW_REQ = 0x10,
            L_DATA_REQ = 0x11,
            L_POLL_DATA_REQ = 0x13,
            L_POLL_DATA_CON = 0x25,
            L_DATA_IND = 0x29,
            L_BUSMON_IND = 0x2B,
            L_RAW_IND = 0x2D,
            L_DATA_CON = 0x2E,
            L_RAW_CON = 0x2F
        }
        DataMessageCode _messageCode;
        public DataMessageCode MessageCode
        {
            get { return _messageCode; }
            set
            { _messageCode = value; RaisePropertyChanged("MessageCode"); }
        }


        // AditionalInfoLength
        int _aditionalInfoLength;
        /// <summary>
        /// This length is stored independently of AditionalInfo; setting one does not update the
        /// other.
        /// </summary>
        public int AditionalInfoLength
        {
            get { return _aditionalInfoLength; }
            set
            { _aditionalInfoLength = value; RaisePropertyChanged("AditionalInfoLength"); }
        }

        // AditionalInfo
        byte[] _aditionalInfo;
        public byte[] AditionalInfo
        {
            get { return _aditionalInfo; }
            set
            { _aditionalInfo = value; RaisePropertyChanged("AditionalInfo"); }
        }

        //  StandardFrame
        bool _standardFrame;
        /// <summary>
        /// StandardFrame, Reserved, Repeat and SystemBroadcast hold the results of the KnxHelper
        /// tests on bits 7, 6, 5 and 4 of the first control byte.
        /// </summary>
        public bool StandardFrame
        {
            get { return _standardFrame; }
            set
            { _standardFrame = value; RaisePropertyChanged("StandardFrame"); }
        }

        // Reserved
        bool _reserved;
        public bool Reserved
        {
            get { return _reserved; }
            set
            { _reserved = value; RaisePropertyChanged("Reserved"); }
        }

        // Repeat
        bool _repeat;
        public bool Repeat
        {
            get { return _repeat; }
            set
            { _repeat = value; RaisePropertyChanged("Repeat"); }
        }

        // SystemBroadcast
        bool _systemBroadcast;
        public bool SystemBroadcast
        {
            get { return _systemBroadcast; }
            set
            { _systemBroadcast = value; RaisePropertyChanged("SystemBroadcast"); }
        }

        // Priority
        public enum TelegramPriority
        {
            /// <summary>
            /// The values 0 to 3 equal the two-bit field KnxHelper.Priority returns, so a result of
            /// 3 casts to LOW.
            /// </summary>
            SYSTEM = 0,
            NORMAL = 1,
            urgent = 2,
            LOW = 3,
        }
        TelegramPriority _priority;
        public TelegramPriority Priority
        {
            get { return _priority; }
            set
            { _priority = value; RaisePropertyChanged("Priority"); }
        }

        // AcknowledgeRequested
        bool _acknowledgeRequested;
        /// <summary>
        /// AcknowledgeRequested and ErrorConfirm hold bits 1 and 0 of the first control byte, as
        /// read by KnxHelper.
        /// </summary>
        public bool AcknowledgeRequested
        {
            get { return _acknowledgeRequested; }
            set
            { _acknowledgeRequested = value; RaisePropertyChanged("AcknowledgeRequested"); }
        }

        // ErrorConfirm
        bool _errorConfirm;
        public bool ErrorConfirm
        {
            get { return _errorConfirm; }
            set
            { _errorConfirm = value; RaisePropertyChanged("ErrorConfirm"); }
        }

        // GroupAddress
        bool _groupAddress;
        public bool GroupAddress
        {
            get { return _groupAddress; }
            set
            { _groupAddress = value; RaisePropertyChanged("GroupAddress"); }
        }

        // RoutingHopCount
        int _routingHopCount;
        /// <summary>
        /// The hop count is a three-bit field when taken from KnxHelper.RoutingHopCount, so 0 to 7.
        /// </summary>
        public int RoutingHopCount
        {
            get { return _routingHopCount; }
            set
            { _routingHopCount = value; RaisePropertyChanged("RoutingHopCount"); }
        }

        // FrameFormat
        int _frameFormat;
        /// <summary>
        /// Holds the low four bits that KnxHelper.FrameFormat returns, 0 to 15.
        /// </summary>
        public int FrameFormat
        {
            get { return _frameFormat; }
            set
            { _frameFormat = value; RaisePropertyChanged("FrameFormat"); }
        }

        // SourceAddress
        string _sourceAddress;
        /// <summary>
        /// Both addresses are kept as text, in the "main/middle/sub" or "area.line.device" form the
        /// KnxHelper converters produce.
        /// </summary>
        public string SourceAddress
        {
            get { return _sourceAddress; }
            set
            { _sourceAddress = value; RaisePropertyChanged("SourceAddress"); }
        }

        // DestinationAddress
        string _destinationAddress;
        public string DestinationAddress
        {
            get { return _destinationAddress; }
            set
            { _destinationAddress = value; RaisePropertyChanged("DestinationAddress"); }
        }

        // DataLength
        int _dataLength;
        public int DataLength
        {
            get { return _dataLength; }
            set
            { _dataLength = value; RaisePropertyChanged("DataLength"); }
        }

        // TCPI
        public enum TCPICommand
        {
            /// <summary>
            /// These values are the same two-bit codes KnxHelper.TCPI extracts from the top bits of
            /// the second byte.
            /// </summary>
            UNNUMBERED_DATA_PACKET = 0b00,
            NUMBERED_DATA_PACKET = 0b01,
            UNNUMBERED = 0b10,
            NUMBERED_CONTROL_DATA = 0b11,
        }
        TCPICommand _tpci;
        public TCPICommand TPCI
        {
            get { return _tpci; }
            set
            { _tpci = value; RaisePropertyChanged("TPCI"); }
        }

        // APCI
        public enum ACPICommand
        {
            /// <summary>
            /// KnxHelper.ACPI returns 0, 1 or 3 for the byte patterns it recognises, but 4 or 5
            /// otherwise, and no member here carries those two values.
            /// </summary>
            READ = 0,
            RESPONSE = 1,
            WRITE = 2,
            WRITEMEMORY = 3,
        }
        ACPICommand _acpi;
        public ACPICommand APCI
        {
            get { return _acpi; }
            set
            { _acpi = value; RaisePropertyChanged("APCI"); }
        }

        // Data
        string _data;
        /// <summary>
        /// Data, DataByte and FormatedData are set separately; changing the raw bytes does not
        /// refresh either text form.
        /// </summary>
        public string Data
        {
            get { return _data; }
            set
            { _data = value; RaisePropertyChanged("Data"); }
        }

        // DataByte
        byte[] _dataByte;
        public byte[] DataByte
        {
            get { return _dataByte; }
            set
            { _dataByte = value; RaisePropertyChanged("DataByte"); }
        }

        // FormatedData
        string _formatedData;
        public string FormatedData
        {
            get { return _formatedData; }
            set
            { _formatedData = value; RaisePropertyChanged("FormatedData"); }
        }

        // SizeInBit
        int _sizInBit;
        public int SizeInBit
        {
            get { return _sizInBit; }
            set
            { _sizInBit = value; RaisePropertyChanged("SizeInBit"); }
        }

    }
}
