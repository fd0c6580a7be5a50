/*
 * Checks the datapoint types that Reader reads from its resources: their fields, the display text
 * that SetLanguage adds, how KnxConvertData turns value bytes into text for each type, and how
 * DPTChange reformats stored bytes under another type. The types are read once and shared by all
 * tests, and each value is handed over inside a padded buffer shaped like a telegram.
 */
using System.Collections.Generic;
using System.Linq;
using hc_UdpTool.Knx;
using hc_UdpTool.Knx.DPT;
using Xunit;

namespace UdpToolTests
{
    public class DatapointTypeTests
    {
        /// <summary>
        /// A static initializer, so the resources are read once for the whole class rather than
        /// once per test.
        /// </summary>
        static readonly List<DatapointType> Types = Reader.ReadTypes();

        static DatapointType Type(string id)
        {
            // Single throws InvalidOperationException when no type or more than one type has the
            // id, so a mistyped id fails the test at this lookup.
            return Types.Single(t => t.Id == id);
        }

        // The value sits at index 6 onward, as in a telegram buffer.
        static byte[] Telegram(params byte[] value)
        {
            // Telegram(0x00, 0x01) gives 12 bytes: six zeros, 0x00 at index 6, 0x01 at index 7,
            // then four zeros.
            return new byte[6].Concat(value).Concat(new byte[4]).ToArray();
        }

        [Fact]
        public void ReadTypes_ListsSubtypesWithTheirFields()
        {
            // Every entry ReadTypes returns is a subtype, and the main type DPT-1 does not appear
            // among them.
            Assert.All(Types, t => Assert.True(t.isSubType));
            Assert.DoesNotContain(Types, t => t.Id == "DPT-1");

            // Number holds the subtype part of the name: "5.001" has Number 1, and
            // DPT_Value_1_Ucount has Number 10.
            var scaling = Type("DPT_Scaling");
            Assert.Equal(1, scaling.Number);
            Assert.Equal("5.001", scaling.Name);
            Assert.Equal("scaling", scaling.Text);
            Assert.Equal(8, scaling.SizeInBit);
            Assert.Equal("%", scaling.Unit);
            Assert.Equal(10, Type("DPT_Value_1_Ucount").Number);
            Assert.Equal(1, Type("DPT_Switch").SizeInBit);
            // The id is matched exactly as it stands, including the space.
            Assert.Equal("K", Type("DPT_Absolute_ Temperature").Unit);
        }

        [Fact]
        public void SetLanguage_SetsDisplayTextById()
        {
            // The second id has no entry in the resource, so its DisplayText stays null rather
            // than being given some default text.
            var list = new List<DatapointType> { Type("DPT_Switch"), new DatapointType { Id = "DPT_Unknown" } };

            Reader.SetLanguage(list);

            Assert.Equal("1.001 Switch", list[0].DisplayText);
            Assert.Null(list[1].DisplayText);
        }

        [Fact]
        public void KnxConvertData_DecodesByType()
        {
            Assert.Equal("True", global::Knx.KnxConvertData.Data(Type("DPT_Switch"), Telegram(0x00, 0x01)));
            // 0x02 reads as False, so DPT_Switch does not treat every nonzero byte as True.
            Assert.Equal("False", global::Knx.KnxConvertData.Data(Type("DPT_Switch"), Telegram(0x00, 0x02)));
            // 0x80 is 128, and 128 × 100 / 255 ≈ 50.2, which is shown as 50%.
            Assert.Equal("50%", global::Knx.KnxConvertData.Data(Type("DPT_Scaling"), Telegram(0x00, 0x80)));
            Assert.Equal("21 Lux", global::Knx.KnxConvertData.Data(Type("DPT_Value_Lux"), Telegram(0x0C, 0x1A)));
            // Four 0xFF bytes read as a signed 32-bit value give -1; 0x00000064 gives 100.
            Assert.Equal("-1 Wh", global::Knx.KnxConvertData.Data(Type("DPT_ActiveEnergy"), Telegram(0xFF, 0xFF, 0xFF, 0xFF)));
            Assert.Equal("100 Wh", global::Knx.KnxConvertData.Data(Type("DPT_ActiveEnergy"), Telegram(0x00, 0x00, 0x00, 0x64)));
            // A type with an unknown id gives the text "none" instead of throwing.
            Assert.Equal("none", global::Knx.KnxConvertData.Data(new DatapointType { Id = "DPT_Unknown" }, Telegram(0x01)));
        }

        [Fact]
        public void KnxConvertData_DecodesSignedFloatAndPayloadValues()
        {
            // 2-byte floats: 0x0C1A is 21, 0x8A24 is -30.
            Assert.Equal("21 °C", global::Knx.KnxConvertData.Data(Type("DPT_Value_Temp"), Telegram(0x0C, 0x1A)));
            Assert.Equal("-30 °C", global::Knx.KnxConvertData.Data(Type("DPT_Value_Temp"), Telegram(0x8A, 0x24)));
            Assert.Equal("-30 K", global::Knx.KnxConvertData.Data(Type("DPT_Value_Tempd"), Telegram(0x8A, 0x24)));
            Assert.Equal("-30 °F", global::Knx.KnxConvertData.Data(Type("DPT_Value_Tempf"), Telegram(0x8A, 0x24)));

            // 0xFFFE read as a signed 16-bit value gives -2.
            Assert.Equal("-2", global::Knx.KnxConvertData.Data(Type("DPT_Value_2_Count"), Telegram(0xFF, 0xFE)));
            Assert.Equal("256 s", global::Knx.KnxConvertData.Data(Type("DPT_LongTimePeriod"), Telegram(0x00, 0x00, 0x01, 0x00)));
            Assert.Equal("0 Ω", global::Knx.KnxConvertData.Data(Type("DPT_Value_DecimalFactor"), Telegram(0x00, 0x00, 0x00, 0x00)));
            Assert.Equal("-2 l", global::Knx.KnxConvertData.Data(Type("DPT_FuelAmount"), Telegram(0xFF, 0xFE)));
            // An empty buffer has no byte at index 6, yet it gives "0" and does not throw.
            Assert.Equal("0", global::Knx.KnxConvertData.Data(Type("DPT_FuelAmount"), new byte[0]));
        }

        [Fact]
        public void DPTChange_ReformatsTheSameBytes()
        {
            // Under DPT_Scaling the same 0xFF byte reads as 255 × 100 / 255 = 100, and
            // FormatedData is the only change raised, once.
            var data = new KnxFormatedData(Type("DPT_Switch"), Telegram(0x00, 0xFF));
            var changed = new List<string>();
            data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            data.DPTChange(Type("DPT_Scaling"));

            Assert.Equal("100%", data.FormatedData);
            Assert.Equal(new[] { "FormatedData" }, changed);
        }
    }
}
