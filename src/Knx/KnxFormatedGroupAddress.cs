/*
 * Describes one group address as a bindable row: the main and middle group names and numbers, a
 * sub-group name, the address text, its datapoint type, a priority string and a selection flag.
 * Every setter stores the value and raises a change notification named after its property. The
 * class has no access modifier, so it is internal to its assembly.
 */
using hc_UdpTool;
using hc_UdpTool.Knx.DPT;

namespace Knx
{
    class KnxFormatedGroupAddress: ViewModelBase

    {
        // MainGroupName
        string _mainGroupName;
        public string MainGroupName
        {
            get { return _mainGroupName; }
            set
            { _mainGroupName = value; RaisePropertyChanged("MainGroupName"); }
        }

        // MainGroupNumber
        int _mainGroupNumber;
        public int MainGroupNumber
        {
            get { return _mainGroupNumber; }
            set
            { _mainGroupNumber = value; RaisePropertyChanged("MainGroupNumber"); }
        }


        // MiddleGroupName
        string _middleGroupName;
        public string MiddleGroupName
        {
            get { return _middleGroupName; }
            set
            { _middleGroupName = value; RaisePropertyChanged("MiddleGroupName"); }
        }

        // MiddleGroupNumber
        int _middleGroupNumber;
        public int MiddleGroupNumber
        {
            get { return _middleGroupNumber; }
            set
            { _middleGroupNumber = value; RaisePropertyChanged("MiddleGroupNumber"); }
        }

        // NameSubGroup
        string _subGroupName;
        public string NameSubGroup
        {
            get { return _subGroupName; }
            set
            { _subGroupName = value; RaisePropertyChanged("NameSubGroup"); }
        }
        
        // GroupAddress
        string _formatedGroupAdress;
        /// <summary>
        /// The address text is stored on its own and is not built from MainGroupNumber or
        /// MiddleGroupNumber, so the two can disagree.
        /// </summary>
        public string GroupAddress
        {
            get { return _formatedGroupAdress; }
            set
            { _formatedGroupAdress = value; RaisePropertyChanged("GroupAddress"); }
        }

        // DataType
        DatapointType _dataType;
        /// <summary>
        /// The DatapointType kept here is the kind of value KnxConvertData.Data needs to turn
        /// payload bytes into text.
        /// </summary>
        public DatapointType DataType
        {
            get { return _dataType; }
            set
            { _dataType = value; RaisePropertyChanged("DataType"); }
        }


        // Prio
        string _prio;
        public string Prio
        {
            get { return _prio; }
            set
            { _prio = value; RaisePropertyChanged("Prio"); }
        }
        
        // IsSelected
        bool _isSelected;
        /// <summary>
        /// Changing the selection raises a notification like the other properties.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            { _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }
    }
}
