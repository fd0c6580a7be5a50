using System;
using System.IO;
using System.Linq;
using System.Reflection;
using hc_UdpTool;
using hc_UdpTool.Knx;
using hc_UdpTool.Knx.DPT;
using Xunit;

namespace UdpToolTests
{
    // Both tests write the one import.esf that ImportData reads.
    [Collection("import.esf")]
    public class ImportEsfTests
    {
        static Import_esf_File[] Import(string groups)
        {
            // The very path ImportData builds.
            var path = Path.GetDirectoryName(typeof(Import_esf_File).Assembly.Location) + "\\" + "import.esf";
            File.WriteAllText(path, "<Export><Data>\n<Groups>" + groups + "</Groups></Data></Export>");
            try
            {
                return Import_esf_File.ImportData(Reader.ReadTypes()).ToArray();
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ImportData_ReadsGroupEntries()
        {
            var list = Import("Light..GroundFloor..Kitchen⁃-1.0.1 Heating..FirstFloor..Bath⁃-2.1.5");

            Assert.Equal(2, list.Length);
            Assert.Equal("Light", list[0].NameMainGroup);
            Assert.Equal("GroundFloor", list[0].NameMiddleGroup);
            Assert.Equal("Kitchen⁃-1.0.1", list[0].NameSubGroup);
            Assert.Equal("1.0.1", list[0].GroupAddress);
            Assert.Equal("Heating", list[1].NameMainGroup);
            Assert.Equal("2.1.5", list[1].GroupAddress);
            Assert.All(list, item => Assert.Equal("DPT-1.001", item.DataType));
            Assert.All(list, item => Assert.Equal("DPT_Switch", item.DataType2.Id));

            // Each entry's type comes from its own marker.
            list = Import("A..B..C⁃-1.0.1-DT:9 A..B..D⁃-1.0.2");
            Assert.Equal("DPT_Switch_Control", list[0].DataType2.Id);
            Assert.Equal("DPT_Switch", list[1].DataType2.Id);

            Assert.Empty(Import("no entries here"));
        }

        [Fact]
        public void GroupAddress_BuildsTreeAndPropagatesTicks()
        {
            var tree = new GroupAddress(Import("Light..GroundFloor..Kitchen⁃-1.0.1 Light..GroundFloor..Hall⁃-1.0.2 Heating..FirstFloor..Bath⁃-2.1.5"));

            Assert.Equal(new[] { "Heating", "Light" }, tree.ListMainGroup.Select(m => m.Name));
            var light = tree.ListMainGroup[1];
            var floor = light.ListMiddleGroup.Single();
            Assert.Equal("GroundFloor", floor.Name);
            Assert.Equal(new[] { "1.0.1", "1.0.2" }, floor.ListSubGroup.Select(s => s.Address));

            // Ticking a main group ticks everything below it, and the change is raised.
            var raised = 0;
            floor.ListSubGroup[0].PropertyChanged += (s, e) => raised++;
            tree.SetCheckbox(light);
            Assert.True(light.IsChecked);
            Assert.True(floor.IsChecked);
            Assert.All(floor.ListSubGroup, s => Assert.True(s.IsChecked));
            Assert.Equal(1, raised);

            // One sub group unticked: its middle group becomes mixed, and so does a main group
            // whose only middle group is mixed.
            floor.ListSubGroup[0].IsChecked = false;
            tree.SetCheckbox(floor.ListSubGroup[0]);
            Assert.Null(floor.IsChecked);
            Assert.Null(light.IsChecked);

            // Both unticked: the parents follow the one shared value.
            floor.ListSubGroup[1].IsChecked = false;
            tree.SetCheckbox(floor.ListSubGroup[1]);
            Assert.False(floor.IsChecked);
            Assert.False(light.IsChecked);

            // A mixed middle group counts as ticked when clicked.
            floor.IsChecked = null;
            tree.SetCheckbox(floor);
            Assert.True(floor.IsChecked);
            Assert.True(light.IsChecked);
        }
    }
}
