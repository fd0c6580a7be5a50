/*
 * Builds a three-level tree of main, middle and sub groups from imported entries and keeps its
 * tri-state checkboxes consistent for the group address window. The GroupAddress constructor sorts
 * and groups the entries once into ListMainGroup, and the window uses that object as its
 * DataContext. A checkbox click passes the clicked group to SetCheckbox, which pushes a main or
 * middle group's state down to its children. For middle and sub groups it then recomputes the
 * middle and main groups bottom-up through setCheckbox_Middle_Main. Clicking a label opens
 * MetaDataWindow for that group's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace hc_UdpTool
{
    public class GroupAddress : ViewModelBase
    {
        private System.Collections.ObjectModel.ObservableCollection<MainGroup> _listMainGroup;

        public GroupAddress(IEnumerable<Knx.Import_esf_File> list)
        {
            // GroupBy keeps the order in which keys first appear, so sorting first yields main
            // groups in name order, and the same holds for middle groups below.
            var orderList = list.OrderBy(entry => entry.NameMainGroup).GroupBy(entry => entry.NameMainGroup).ToList();

            var listMainGroup = new System.Collections.ObjectModel.ObservableCollection<MainGroup>();

            foreach (var mainGroupEntries in orderList)
            {
                var mainGroup = new MainGroup
                {
                    Name = mainGroupEntries.Key,
                };

                var orderList2 = mainGroupEntries.OrderBy(entry => entry.NameMiddleGroup).GroupBy(entry => entry.NameMiddleGroup).ToList();

                foreach (var item in orderList2)
                {
                    var middleGroup = new MiddleGroup(item.Key);

                    // Sub groups sort by the GroupAddress string with the default string comparer,
                    // not numerically, so when earlier characters match, "10" sorts before "2".
                    middleGroup.ListSubGroup = new System.Collections.ObjectModel.ObservableCollection<SubGroup>(item.OrderBy(x => x.GroupAddress).ToList().Select(x => new SubGroup
                    {
                        Address = x.GroupAddress,
                        DataType = x.DataType,
                        Name = x.NameSubGroup,
                        Prio = x.Prio,

                    }).ToList());

                    mainGroup.ListMiddleGroup.Add(middleGroup);
                }

                listMainGroup.Add(mainGroup);
            }

            ListMainGroup = listMainGroup;
        }

        /// <summary>
        /// Set only by the constructor, and the setter raises no property change.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MainGroup> ListMainGroup
        {
            get => _listMainGroup; set => _listMainGroup = value;
        }

        public void SetCheckbox(object group)
        {
            // Dispatch is by runtime type name, so any other object, including a subclass with a
            // different name, is ignored.
            switch (group.GetType().Name)
            {
                case "MainGroup":
                    var mainGroup = (MainGroup)group;
                    // Maps a mixed (null) state to true and leaves true or false unchanged, so
                    // clicking a partly ticked group ticks all of it. The value is then copied to
                    // every middle and sub group, which is why no recomputation follows.
                    mainGroup.IsChecked = mainGroup.IsChecked != false;
                    foreach (var middleGroup in mainGroup.ListMiddleGroup)
                    {
                        middleGroup.IsChecked = mainGroup.IsChecked;
                        foreach (var subGroup in middleGroup.ListSubGroup)
                            subGroup.IsChecked = mainGroup.IsChecked;
                    }
                    break;
                case "MiddleGroup":
                    var middle = (MiddleGroup)group;
                    // Same mapping as for a main group, pushed to the sub groups, after which the
                    // parent main group has to be recomputed.
                    middle.IsChecked = middle.IsChecked != false;
                    foreach (var subGroup in middle.ListSubGroup)
                        subGroup.IsChecked = middle.IsChecked;
                    setCheckbox_Middle_Main();
                    break;
                case "SubGroup":
                    // The sub group's own value is left as it is, and only its ancestors are
                    // recomputed.
                    setCheckbox_Middle_Main();
                    break;
            }
        }

        /// <summary>
        /// Derives a main group's state from its middle groups. With no children it is left as is.
        /// A single shared value is copied, so middle groups that are all mixed leave it mixed.
        /// Differing values give null.
        /// </summary>
        private void setCheckboxMiddleGroup(MainGroup group)
        {
            // Example: middle states true, true, null give the distinct list [true, null], count
            // 2, so the main group becomes null.
            var checkedGroups = group.ListMiddleGroup.Select(s2 => s2.IsChecked).Distinct().ToList();

            switch (checkedGroups.Count)
            {
                case 0:
                    break;
                case 1:
                    {
                        var value = group.ListMiddleGroup.Select(s2 => s2.IsChecked).Distinct().ToList().FirstOrDefault();
                        group.IsChecked = value;
                    }
                    break;

                default:
                    group.IsChecked = null;
                    break;
            }
        }

        /// <summary>
        /// Same rule as setCheckboxMiddleGroup, applied to a middle group's sub groups, except that
        /// a shared null (no sub group ticked yet) becomes false.
        /// </summary>
        private void setCheckboxSubGroup(MiddleGroup group)
        {
            // Example: sub groups false, null give count 2 and a null middle state, while null,
            // null give a single null, which becomes false.
            var checkedGroups = group.ListSubGroup.Select(s3 => s3.IsChecked).Distinct().ToList();

            switch (checkedGroups.Count)
            {
                case 0:
                    break;
                case 1:
                    {
                        var value = group.ListSubGroup.Select(s3 => s3.IsChecked).Distinct().ToList().FirstOrDefault();
                        if (value == null)
                            group.IsChecked = false;
                        else
                            group.IsChecked = value;
                    }
                    break;

                default:
                    group.IsChecked = null;
                    break;
            }
        }

        private void setCheckbox_Middle_Main()
        {
            // Walks every main group, not only the clicked one's ancestors. Each main group's
            // middle groups are refreshed before the main group itself, so it reads their new
            // values.
            foreach (var mainGroup in ListMainGroup)
            {
                foreach (var middleGroup in mainGroup.ListMiddleGroup)
                    setCheckboxSubGroup(middleGroup);

                setCheckboxMiddleGroup(mainGroup);
            }
        }
    }

    /// <summary>
    /// Only IsChecked calls RaisePropertyChanged, and the other setters just store the value.
    /// </summary>
    public class MainGroup : ViewModelBase
    {
        private string _name;
        private System.Collections.ObjectModel.ObservableCollection<MiddleGroup> _listMiddleGroup;

        private bool? _isChecked;
        private bool _selected;

        public MainGroup()
        {
            ListMiddleGroup = new System.Collections.ObjectModel.ObservableCollection<MiddleGroup>();
        }


        public string Name
        {
            get => _name; set => _name = value;
        }

        public System.Collections.ObjectModel.ObservableCollection<MiddleGroup> ListMiddleGroup
        {
            get => _listMiddleGroup; set => _listMiddleGroup = value;
        }

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public bool Selected { get => _selected; set => _selected = value; }
    }

    public class MiddleGroup : ViewModelBase
    {
        private string _name;
        private System.Collections.ObjectModel.ObservableCollection<SubGroup> _listSubGroup;

        private bool? _isChecked;
        private bool _selected;

        public MiddleGroup(string name)
        {
            Name = name;
            ListSubGroup = new System.Collections.ObjectModel.ObservableCollection<SubGroup>();
        }

        public string Name
        {
            get => _name; set => _name = value;
        }

        public System.Collections.ObjectModel.ObservableCollection<SubGroup> ListSubGroup
        {
            get => _listSubGroup; set => _listSubGroup = value;
        }

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public bool Selected { get => _selected; set => _selected = value; }
    }

    public class SubGroup : ViewModelBase
    {
        private string _name;
        private string _address;
        private string _dataType;
        private string _prio;
        /// <summary>
        /// Starts null, so once a recompute runs, a middle group whose sub groups are all still
        /// null is set to false.
        /// </summary>
        private bool? _isChecked;
        private bool _selected;

        public string Name { get => _name; set => _name = value; }
        public string Address { get => _address; set => _address = value; }
        public string DataType { get => _dataType; set => _dataType = value; }
        public string Prio { get => _prio; set => _prio = value; }
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        public bool Selected { get => _selected; set => _selected = value;}
    }


    public partial class GroupAddressWindow : Window
    {
        private readonly GroupAddress _groupAddress;
        public GroupAddressWindow(GroupAddress groupAddress)
        {
			_groupAddress = groupAddress;
            // The same GroupAddress instance is both the binding source and the object the click
            // handler below updates.
            DataContext = _groupAddress;
			InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
			var checkBox = sender as CheckBox;
			// The checkbox's DataContext is passed on, and SetCheckbox acts only when it is a
			// MainGroup, MiddleGroup or SubGroup. A sender that is not a CheckBox leaves checkBox
			// null and throws NullReferenceException here.
			_groupAddress.SetCheckbox(checkBox.DataContext);
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			var textBlock = sender as TextBlock;

            var group = textBlock.DataContext;

            var window = new MetaDataWindow();

            // The dialog receives only the clicked group's Name string as its DataContext, and for
            // any other DataContext none is assigned. ShowDialog then blocks until the dialog
            // closes.
            if (group is SubGroup)
                window.DataContext = ((SubGroup)group).Name;
            else if (group is MiddleGroup)
                window.DataContext = ((MiddleGroup)group).Name;
            else if (group is MainGroup)
                window.DataContext = ((MainGroup)group).Name;
            window.ShowDialog();
        }
    }
}
