/*
 * Builds a list of group entries from a file named import.esf beside the running assembly.
 * ImportData takes the text of the first Data element, splits it on whitespace and treats every
 * token containing the character ⁃ as one entry. For each entry it takes group names from the '..'
 * pieces and a group address from a two-dot piece. It then picks a DatapointType from the supplied
 * list with FindEisType, after the list may have been narrowed by a number found in the text. The
 * chosen type's Number becomes the DataType text, and any failure is printed and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using hc_UdpTool.Knx.DPT;

namespace hc_UdpTool.Knx
{
    /// <summary>
    /// Holds one imported entry. The setters below only store their values, and none of them calls
    /// OnPropertyChanged.
    /// </summary>
    public class Import_esf_File : ViewModelBase
    {
        #region private
        /// <summary>
        /// Backing fields for the three name properties. They are filled from the last three '..'
        /// pieces of an entry, or with 'none' when there are fewer pieces.
        /// </summary>
        private string _groupNameMain;
        private string _groupNameMiddle;
        private string _groupNameSub;
        /// <summary>
        /// Stays null when an entry has no piece with exactly two dots.
        /// </summary>
        private string _groupAddress;
        /// <summary>
        /// Holds the text built from the matched type's Number, for example DPT-1.001.
        /// </summary>
        private string _dptText;
        /// <summary>
        /// The DatapointType chosen from the list passed to ImportData; Single returns that list's
        /// own item.
        /// </summary>
        private DatapointType _dataType2;
        /// <summary>
        /// ImportData never assigns this, so imported entries keep null here.
        /// </summary>
        private string _prio;
        /// <summary>
        /// ImportData sets this to false for every imported entry.
        /// </summary>
        private bool _isSelected;
        #endregion
        /// <summary>
        /// Получает или задает имя главной группы
        /// </summary>
        public string NameMainGroup
        {
            get => _groupNameMain;
            set => _groupNameMain = value;
        }
        /// <summary>
        /// Получает или задает имя второстипенной
        /// </summary>
        public string NameMiddleGroup
        {
            get => _groupNameMiddle;
            set => _groupNameMiddle = value;
        }
        /// <summary>
        /// Полчить или задать имя подгруппы
        /// </summary>
        public string NameSubGroup
        {
            get => _groupNameSub;
            set => _groupNameSub = value;
        }
        /// <summary>
        /// Получить или задать адрес группы
        /// </summary>
        public string GroupAddress {
            get => _groupAddress;
            set => _groupAddress = value;
        }
        /// <summary>
        /// Полчить или задать текст типа данных
        /// </summary>
        public string DataType {
            get => _dptText;
            set => _dptText = value;
        }
        /// <summary>
        /// Полчить или задать тип данных
        /// </summary>
        public DatapointType DataType2 {
            get => _dataType2;
            set => _dataType2 = value;
        }
        /// <summary>
        /// Полчучить или задать приоритет
        /// </summary>
        public string Prio {
            get => _prio;
            set => _prio = value;
        }
        /// <summary>
        /// Получить или задать значение выделения данной задачи
        /// </summary>
        public bool IsSelected {
            get => _isSelected;
            set => _isSelected = value;
        }
        /// <summary>
        /// Заполняет список svc-командами и вычисляет имена группы
        /// </summary>
        /// <param name="listDPT">типы данных</param>
        /// <returns>Команды svc</returns>
        public static IEnumerable<Import_esf_File> ImportData(IEnumerable<DatapointType> listDPT)
        {
            // The file name is fixed, and callers cannot pass another source.
            var outputFile = "import.esf";
            // Stays empty until the Data element is read.
            var fileData = "";
            //Ассемблер для получения данных
            var assmeblyFile = Assembly.GetExecutingAssembly().Location;
            // The path is the assembly's folder joined with a backslash, so the file must sit next
            // to the assembly. A missing file makes XmlReader.Create throw, and the catch below
            // prints and rethrows it.
            var temOutput = Path.GetDirectoryName(assmeblyFile) +"\\"+ outputFile;
            // This is the working list that the number switch narrows. It starts as the full list
            // and is reset after each entry.
            var types = listDPT;
            // Collects entries in file order. Nothing is returned if any entry fails, because the
            // catch at the end of the loop rethrows.
            var listAssembler = new List<Import_esf_File>();
            try
            {
                // The reader is closed when the using block ends, so all later parsing works on
                // the string fileData alone.
                using (var reader = XmlReader.Create(temOutput))
                {
                    // Reads node by node until the first start element named Data. The loop is
                    // left right after that element, so any later Data elements are ignored.
                    while (reader.Read())
                    {
                        //Поиск узлов
                        if (reader.IsStartElement())
                        {
                            // The name comparison is exact and case-sensitive, and it includes any
                            // namespace prefix.
                            if (reader.Name != "Data") continue;
                            // This Read and the one in the while condition move two nodes past the
                            // Data start tag before ReadInnerXml is called. fileData therefore
                            // holds the inner XML of the node reached after those two reads.
                            reader.Read();
                            while (reader.Read())
                            {
                                // The break makes the inner loop run at most once.
                                fileData = reader.ReadInnerXml();
                                break;
                            }
                            // If the file has no Data element, fileData stays empty and no token
                            // below contains ⁃, so the method returns an empty list.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is printed and then rethrown unchanged, so the caller still
                // receives it.
                Console.WriteLine(e);
                throw;
            }
            // Split with no arguments breaks at every whitespace character, so no resulting token
            // holds whitespace, and runs of whitespace give empty tokens.
            var groups = fileData.Split();

            // Only tokens that contain ⁃ become entries; all other tokens, including empty ones,
            // are dropped.
            foreach (var item in groups.Where((s)=>s.Contains("⁃")))
            {
                try
                {
                    //Разделяем по подгруппам
                    var subGroupData = item.Split(new[] { ".." }, StringSplitOptions.RemoveEmptyEntries);
                    // Names are taken from the end of the '..' split. Example: pieces A, B, C and
                    // D give main B, middle C and sub D. A token without '..' gives one piece,
                    // which becomes the sub name, and 'none' for the other two.
                    var subGroupLen = subGroupData.Length;
                    //наименования групп
                    var asseblerItem = new Import_esf_File
                    {
                        NameMainGroup = subGroupLen >= 3 ? subGroupData[subGroupLen - 3] : "none",
                        NameMiddleGroup = subGroupLen >= 2 ? subGroupData[subGroupLen - 2] : "none",
                        NameSubGroup = subGroupLen >= 1 ? subGroupData[subGroupLen - 1] : "none",
                        IsSelected = false
                    };

                    //Поиск строк и обработка
                    var vls = item.Split(new[] { ' ', ' ', '-' }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(x => x.Contains("."));

                    // vls holds the pieces, split at the listed separator characters and '-', that
                    // contain at least one dot.
                    foreach (var str in vls)
                    {
                        // Pieces that still hold ⁃ are printed and skipped.
                        if (str.Contains("⁃"))
                        {
                            Console.WriteLine(str);
                            continue;
                        }
                        // A piece with exactly two dots is taken as the group address, and when
                        // several qualify the last one wins. Example: 1.2.3 is stored, but 1.2 is
                        // not.
                        if (str.Count(x => x.Equals('.')) == 2)
                        {
                            asseblerItem.GroupAddress = str;
                        }
                    }

                    // A second pass over the same kind of pieces looks for a main type number that
                    // narrows types.
                    var str1 = item.Split(new[] { ' ', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Contains("."));
                    foreach (var str in str1)
                    {
                        // Pieces with exactly two dots, the group address candidates found above,
                        // are skipped here.
                        if (str.Split('.').Length == 3)
                        {
                            continue;
                        }
                        // Every dot becomes a comma, so the split on '.' below returns one element
                        // holding the whole piece.
                        var withCommas = str.Replace(".", ",");
                        var newStr = withCommas.Split(new[] { '.' });
                        foreach (var s in newStr)
                        {
                            try
                            {
                                // int.Parse uses integer style with the current culture. A piece
                                // it rejects throws, the catch below prints the error, and types
                                // stays as it was.
                                var dpt = int.Parse(s);
                                // Each case keeps only those listed Ids that are still in types,
                                // so the filters build on each other within one entry. Example: if
                                // one piece yields 1 and another 3, no Id is in both sets and
                                // types ends empty. The later Single in FindEisType then finds
                                // nothing and throws.
                                switch (dpt)
                                {
                                    // Example: after 1, a later match on DPT_Switch, DPT_Invert or
                                    // DPT_UpDown is still found, since those Ids are kept.
                                    case 1:

                                        types = types.Where(si => si.Id == "DPT_Switch"
                                                                  || si.Id == "DPT_Bool"
                                                                  || si.Id == "DPT_Enable"
                                                                  || si.Id == "DPT_Ramp"
                                                                  || si.Id == "DPT_Alarm"
                                                                  || si.Id == "DPT_BinaryValue"
                                                                  || si.Id == "DPT_Step"
                                                                  || si.Id == "DPT_UpDown"
                                                                  || si.Id == "DPT_OpenClose"
                                                                  || si.Id == "DPT_Start"
                                                                  || si.Id == "DPT_State"
                                                                  || si.Id == "DPT_Invert"
                                                                  || si.Id == "DPT_DimSendStyle"
                                                                  || si.Id == "DPT_InputSource"
                                                                  || si.Id == "DPT_Arm"
                                                                  || si.Id == "DPT_AlarmReaction").ToList();
                                        break;
                                    // Keeps the _Control variants of the Ids kept for 1, including
                                    // DPT_Ramp_Control and DPT_Switch_Control, which FindEisType
                                    // picks for DT:10 and DT:9.
                                    case 2:
                                        types = types.Where(si => si.Id == "DPT_Switch_Control"
                                                                  || si.Id == "DPT_Bool_Control"
                                                                  || si.Id == "DPT_Enable_Control"
                                                                  || si.Id == "DPT_Ramp_Control"
                                                                  || si.Id == "DPT_Alarm_Control"
                                                                  || si.Id == "DPT_BinaryValue_Control"
                                                                  || si.Id == "DPT_Step_Control"
                                                                  || si.Id == "DPT_UpDown_Control"
                                                                  || si.Id == "DPT_OpenClose_Control"
                                                                  || si.Id == "DPT_Start_Control"
                                                                  || si.Id == "DPT_State_Control"
                                                                  || si.Id == "DPT_Invert_Control").ToList();
                                        break;
                                    // Keeps only the two Ids that FindEisType picks for BTNS-3:3,
                                    // BDir:3 and Dim:3.
                                    case 3:
                                        types = types.Where(si => si.Id == "DPT_Control_Dimming"
                                                                  || si.Id == "DPT_Control_Blinds").ToList();
                                        break;
                                    case 4:
                                        types = types.Where(si => si.Id == "DPT_Char_ASCII"
                                                                  || si.Id == "DPT_Char_8859_1").ToList();
                                        break;
                                    // DPT_Angle, DPT_Value_1_Ucount and DPT_Value_4_Ucount all
                                    // stay, so the angle, byte, long, int and float rules in
                                    // FindEisType still resolve after 5.
                                    case 5:
                                        types = types.Where(si => si.Id == "DPT_Scaling"
                                                                  || si.Id == "DPT_Angle"
                                                                  || si.Id == "DPT_DecimalFactor"
                                                                  || si.Id == "DPT_Value_4_Ucount"
                                                                  || si.Id == "DPT_AngleDeg"
                                                                  || si.Id == "DPT_Value_1_Ucount").ToList();
                                        break;
                                    // 6 leaves types unchanged, as do 14 and any number outside 1
                                    // to 20, which has no case.
                                    case 6:
                                        break;
                                    // DPT_PropDataType and DPT_Tariff stay in the set, matching
                                    // the NumberSize:8 and ValueSize:14 rules in FindEisType.
                                    case 7:
                                        types = types.Where(si => si.Id == "DPT_Value_1_Ucount"
                                                                  || si.Id == "DPT_PropDataType"
                                                                  || si.Id == "DPT_Tariff"
                                                                  || si.Id == "DPT_Value_TimePeriodSec"
                                                                  || si.Id == "DPT_Value_TimePeriodMin"
                                                                  || si.Id == "DPT_Value_TimePeriodHrs"
                                                                  || si.Id == "DPT_PropDataType"
                                                                  || si.Id == "DPT_Length"
                                                                  || si.Id == "DPT_Length_mm"
                                                                  || si.Id == "DPT_UElCurrentmA"
                                                                  || si.Id == "DPT_Brightness" ).ToList();
                                        break;
                                    // Keeps DPT_Value_2_Ucount, the target of every short rule in
                                    // FindEisType.
                                    case 8:
                                        types = types.Where(si => si.Id == "DPT_Value_2_Ucount"
                                                                  || si.Id == "DPT_ActiveEnergy_kWh"
                                                                  || si.Id == "DPT_Value_Count").ToList();
                                        break;
                                    // Keeps DPT_Value_Acceleration_Angular, the target of
                                    // ValueSize:15. An Id listed twice has the same effect as
                                    // listing it once.
                                    case 9:
                                        types = types.Where(si => si.Id == "DPT_Value_Temp"
                                                                  || si.Id == "DPT_Value_Tempd"
                                                                  || si.Id == "DPT_Value_Tempa"
                                                                  || si.Id == "DPT_Value_Lux"
                                                                  || si.Id == "DPT_Value_Wsp"
                                                                  || si.Id == "DPT_Value_Pres"
                                                                  || si.Id == "DPT_Power"
                                                                  || si.Id == "DPT_Value_Humidity"
                                                                  || si.Id == "DPT_Value_AirQuality"
                                                                  || si.Id == "DPT_Value_Time1"
                                                                  || si.Id == "DPT_Value_Time2"
                                                                  || si.Id == "DPT_Value_Volt"
                                                                  || si.Id == "DPT_Value_Curr"
                                                                  || si.Id == "DPT_PowerDensity"
                                                                  || si.Id == "DPT_KelvinPerPercent"
                                                                  || si.Id == "DPT_Value_Temp"
                                                                  || si.Id == "DPT_Value_Tempd"
                                                                  || si.Id == "DPT_Value_Tempa"
                                                                  || si.Id == "DPT_Value_Lux"
                                                                  || si.Id == "DPT_Value_Wsp"
                                                                  || si.Id == "DPT_Value_Pres"
                                                                  || si.Id == "DPT_Value_Acceleration"
                                                                  || si.Id == "DPT_Value_Acceleration_Angular"
                                                                  || si.Id == "DPT_Value_Activation_Energy"
                                                                  || si.Id == "DPT_Value_Activity"
                                                                  || si.Id == "DPT_Value_Mol"
                                                                  || si.Id == "DPT_Value_Amplitude"
                                                                  || si.Id == "DPT_Value_AngleRad"
                                                                  || si.Id == "DPT_Value_AngleDeg"
                                                                  || si.Id == "DPT_Value_Angular_Momentum"
                                                                  || si.Id == "DPT_Value_Angular_Velocity"
                                                                  || si.Id == "DPT_Value_Area"
                                                                  || si.Id == "DPT_Value_Capacitance"
                                                                  || si.Id == "DPT_Value_Charge_Density_Surface"
                                                                  || si.Id == "DPT_Value_Charge_Density_Volume"
                                                                  || si.Id == "DPT_Compressibility"
                                                                  || si.Id == "DPT_Conductance"
                                                                  || si.Id == "DPT_Value_Electrical_Conductivity"
                                                                  || si.Id == "DPT_Value_Density"
                                                                  || si.Id == "DPT_Value_Electric_CUrrent"
                                                                  || si.Id == "DPT_Value_Electric_CurrentDensity"
                                                                  || si.Id == "DPT_Electric_DipoleMoment"
                                                                  || si.Id == "DPT_Electric_Displacement"
                                                                  || si.Id == "DPT_Value_Electric_FieldStrength"
                                                                  || si.Id == "DPT_Electric_Flux"
                                                                  || si.Id == "DPT_Electric_FluxDensity"
                                                                  || si.Id == "DPT_Electric_Polarization"
                                                                  || si.Id == "DPT_Electric_Potential"
                                                                  || si.Id == "DPT_Electric_PotentialDifference"
                                                                  || si.Id == "DPT_ElectricalConductivity"
                                                                  || si.Id == "DPT_Energy"
                                                                  || si.Id == "DPT_Enthalpy"
                                                                  || si.Id == "DPT_Flow_Rate_m3h"
                                                                  || si.Id == "DPT_Frequency"
                                                                  || si.Id == "DPT_Value_Heat_Capacity"
                                                                  || si.Id == "DPT_Value_HeatFlowRate"
                                                                  || si.Id == "DPT_Value_Heat_Quantity"
                                                                  || si.Id == "DPT_Value_Impedance"
                                                                  || si.Id == "DPT_Length"
                                                                  || si.Id == "DPT_Value_Length_mm"
                                                                  || si.Id == "DPT_UElCurrentmA"
                                                                  || si.Id == "DPT_Brightness"
                                                                  || si.Id == "DPT_Luminance"
                                                                  || si.Id == "DPT_Luminous_Flux"
                                                                  || si.Id == "DPT_Luminous_Intensity"
                                                                  || si.Id == "DPT_Magnetic_FieldStrength"
                                                                  || si.Id == "DPT_Magnetic_Flux"
                                                                  || si.Id == "DPT_Magnetic_FluxDensity"
                                                                  || si.Id == "DPT_Magnetic_Moment"
                                                                  || si.Id == "DPT_Magnetic_Polarization"
                                                                  || si.Id == "DPT_Magnetization"
                                                                  || si.Id == "DPT_Magnetomotive_Force"
                                                                  || si.Id == "DPT_Mass"
                                                                  || si.Id == "DPT_MassFlux"
                                                                  || si.Id == "DPT_Value_Value_Mus"
                                                                  || si.Id == "DPT_Value_Neutron_Flux"
                                                                  || si.Id == "DPT_Value_Impedance_H"
                                                                  || si.Id == "DPT_Value_Electric_Charge"
                                                                  || si.Id == "DPT_Value_Electric_Potential"
                                                                  || si.Id == "DPT_Value_Weight"
                                                                  || si.Id == "DPT_Value_1_delta_Time"
                                                                  || si.Id == "DPT_volume"
                                                                  || si.Id == "DPT_Volume_Flux"
                                                                  || si.Id == "DPT_Value_Heat_Flow_Rateo"
                                                                  || si.Id == "DPT_Value_Heat_Quantity"
                                                                  || si.Id == "DPT_Value_Imitance"
                                                                  || si.Id == "DPT_Value_Force"
                                                                  || si.Id == "DPT_Absolute_ Temperature"
                                                                  || si.Id == "DPT_Value_Thermal_capacity"
                                                                  || si.Id == "DPT_Value_Surface_Tension"
                                                                  || si.Id == "DPT_Value_Common_Temperature_Coef"
                                                                  || si.Id == "DPT_Value_Thermal_Conductivity"
                                                                  || si.Id == "DPT_Value_ThermoelectricPower"
                                                                  || si.Id == "DPT_Value_Flux_Density"
                                                                  || si.Id == "DPT_Value_Dielectric_Flux_surface_Density"
                                                                  || si.Id == "DPT_Value_Electric_Conductivity"
                                                                  || si.Id == "DPT_Value_Electric_Voltage"
                                                                  || si.Id == "DPT_Value_Electric_Field_Strength"
                                                                  || si.Id == "DPT_Value_Electric_Flux"
                                                                  || si.Id == "DPT_Value_Electric_Displacement"
                                                                  || si.Id == "DPT_Value_Electric_Conductance"
                                                                  || si.Id == "DPT_Value_Electrical_Resistance"
                                                                  || si.Id == "DPT_Value_Electric_Charge_Density"
                                                                  || si.Id == "DPT_Value_Electrical_Conductivity"
                                                                  || si.Id == "DPT_Value_Energy_density"
                                                                  || si.Id == "DPT_Value_Stress"
                                                                  || si.Id == "DPT_Surface_Tension"
                                                                  || si.Id == "DPT_Common_Temperature_Coef"
                                                                  || si.Id == "DPT_Value_Thermal_capacity"
                                                                  || si.Id == "DPT_Value_Thermal_Conductivity"
                                                                  || si.Id == "DPT_ThermoelectricPower"
                                                                  || si.Id == "DPT_Value_Flux_Density"
                                                                  || si.Id == "DPT_Dielectric_Flux_Density"
                                                                  || si.Id == "DPT_Electric_Conductivity"
                                                                  || si.Id == "DPT_Electric_Voltage"
                                                                  || si.Id == "DPT_Electric_Field_Strength"
                                                                  || si.Id == "DPT_Electric_Flux"
                                                                  || si.Id == "DPT_Electric_Displacement"
                                                                  || si.Id == "DPT_Electric_Conductance"
                                                                  || si.Id == "DPT_Electrical_Resistance"
                                                                  || si.Id == "DPT_Electric_Charge_Density"
                                                                  || si.Id == "DPT_Value_Difference_Time2"
                                                                  || si.Id == "DPT_Electrical_Conductivity"
                                                                  || si.Id == "DPT_Energy_density"
                                                                  || si.Id == "DPT_Value_Amount_of_substance"
                                                                  ).ToList();
                                        break;
                                    // 10 and 11 each leave at most one item in types.
                                    case 10:
                                        types = types.Where(si => si.Id == "DPT_TimeOfDay").ToList();
                                        break;
                                    case 11:
                                        types = types.Where(si => si.Id == "DPT_Date").ToList();
                                        break;
                                    // Keeps DPT_Value_4_Ucount and DPT_Tariff among others, so the
                                    // long, int, float, MB:16 and ValueSize:14 rules still
                                    // resolve.
                                    case 12:
                                        types = types.Where(si => si.Id == "DPT_Value_4_Ucount"
                                                                  || si.Id == "DPT_ActiveEnergy"
                                                                  || si.Id == "DPT_ActiveEnergy_kWh"
                                                                  || si.Id == "DPT_ApparantEnergy"
                                                                  || si.Id == "DPT_ReactiveEnergy"
                                                                  || si.Id == "DPT_Value_Time2"
                                                                  || si.Id == "DPT_LongTimePeriod"
                                                                  || si.Id == "DPT_LongTime"
                                                                  || si.Id == "DPT_Tariff"
                                                                  || si.Id == "DPT_Volume"
                                                                  || si.Id == "DPT_Value_Long_delta_timesec"
                                                                  || si.Id == "DPT_Value_Volume_liquar_litre"
                                                                  ).ToList();
                                        break;
                                    // Keeps the energy and power Ids. None of the rules in
                                    // FindEisType names them, so after 13 even the DPT_Switch
                                    // fallback is absent from types.
                                    case 13:
                                        types = types.Where(si => si.Id == "DPT_ActiveEnergy"
                                                                  || si.Id == "DPT_ActiveEnergy_kWh"
                                                                  || si.Id == "DPT_ApparantEnergy"
                                                                  || si.Id == "DPT_ReactiveEnergy"
                                                                  || si.Id == "DPT_Value_DecimalFactor"
                                                                  || si.Id == "DPT_ActiveEnergy_V64"
                                                                  || si.Id == "DPT_Value_Amplitude"
                                                                  || si.Id == "DPT_Value_Power"
                                                                  || si.Id == "DPT_Value_DeltaVolumeFlow"
                                                                  ).ToList();
                                        break;
                                    case 14:
                                        break;
                                    case 15:
                                        types = types.Where(si => si.Id == "DPT_AccessData"
                                                                  || si.Id == "DPT_FuelAmount"
                                                                  ).ToList();
                                        break;
                                    case 16:
                                        types = types.Where(si => si.Id == "DPT_String_ASCII"
                                                                  || si.Id == "DPT_String_8859_1"
                                                                  || si.Id == "DPT_TransparentData_4Byte"
                                                                  || si.Id == "DPT_TransparentData"
                                                                  || si.Id == "DPT_VarString_8859_1"
                                                                  || si.Id == "DPT_DeviceModel"
                                                                  || si.Id == "DPT_OrderInfo"
                                                                  || si.Id == "DPT_PlantCode"
                                                                  || si.Id == "DPT_BlockedChar"
                                                                  || si.Id == "DPT_PCCode"
                                                                  || si.Id == "DPT_CCCode"
                                                                  || si.Id == "DPT_CAddress"
                                                                  || si.Id == "DPT_PAddress"
                                                                  || si.Id == "DPT_TransparentData"
                                                                  ).ToList();
                                        break;
                                    case 17:
                                        types = types.Where(si => si.Id == "DPT_SceneNumber").ToList();
                                        break;
                                    case 18:
                                        types = types.Where(si => si.Id == "DPT_SceneInfo"
                                                                  || si.Id == "DPT_SceneControl").ToList();
                                        break;
                                    case 19:
                                        types = types.Where(si => si.Id == "DPT_TimeOfDay"
                                                                  || si.Id == "DPT_Value_TimePeriodSec"
                                                                  || si.Id == "DPT_Value_TimePeriodMin"
                                                                  || si.Id == "DPT_Value_TimePeriodHrs"
                                                                  || si.Id == "DPT_AngleDeg"
                                                                  ).ToList();
                                        break;
                                    // Keeps DPT_HVACContrMode, which the Dz:9 rule picks.
                                    case 20:
                                        types = types.Where(si => si.Id == "DPT_HVACMode"
                                                                  || si.Id == "DPT_DHWMode"
                                                                  || si.Id == "DPT_HVACPreMode"
                                                                  || si.Id == "DPT_HVACContrMode"
                                                                  || si.Id == "DPT_ADAType"
                                                                  || si.Id == "DPT_BackupMode"
                                                                  || si.Id == "DPT_StartSynchronization"
                                                                  || si.Id == "DPT_Behaviour_Lock_Unlock"
                                                                  || si.Id == "DPT_Behaviour_Bus_Power_Up_Down"
                                                                  || si.Id == "DPT_Bus_Power_Up_Down_Mode"
                                                                  || si.Id == "DPT_Fan_Stage"
                                                                  || si.Id == "DPT_Occ"
                                                                  || si.Id == "DPT_SensorSelect"
                                                                  || si.Id == "DPT_ActuatorConnectType"
                                                                  || si.Id == "DPT_Load_Type_Selection"
                                                                  || si.Id == "DPT_Burner_Type"
                                                                  || si.Id == "DPT_BoilerMode"
                                                                  || si.Id == "DPT_BuildingModeMeters"
                                                                  || si.Id == "DPT_OccModeMeters"
                                                                  || si.Id == "DPT_Priority"
                                                                  || si.Id == "DPT_FuelType"
                                                                  || si.Id == "DPT_SensorModeSelect"
                                                                  || si.Id == "DPT_AlarmClockConnectionType"
                                                                  || si.Id == "DPT_ElectricalConnectionType"
                                                                  || si.Id == "DPT_InternalExternalSensor"
                                                                  || si.Id == "DPT_CombinedStatusRTSM"
                                                                  ).ToList();
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                // Parse errors are only printed, and the loop goes on with the
                                // next piece.
                                Console.WriteLine(e);
                            }
                        }
                    }

                    // The type is searched in this entry's text against the narrowed list.
                    // Single throws if the chosen Id is missing from that list, and the outer
                    // catch then aborts the import.
                    asseblerItem.DataType2 = FindEisType(item, types);

                    // The subtype number of the type, e.g. 1 for DPT_Switch (1.001).
                    var dptText = asseblerItem.DataType2.Number;
                    if (dptText <= 6)
                    {
                        // Numbers up to 6 get the prefix 1, and the format pads to three digits.
                        // Example: 1 gives DPT-1.001.
                        asseblerItem.DataType = "DPT-" + 1 + "." + dptText.ToString("000");
                    }
                    else if (dptText < 101)
                    {
                        // Numbers from 7 to 100 get the prefix 5. Example: 10 gives DPT-5.010.
                        asseblerItem.DataType = "DPT-" + 5 + "." + dptText.ToString("000");
                    }
                    else
                    {
                        // Numbers from 101 up get the prefix 20. Example: 105 gives DPT-20.105,
                        // and numbers with four or more digits are printed in full.
                        asseblerItem.DataType = "DPT-" + 20 + "." + dptText.ToString("000");
                    }
                    // An entry is added only after DataType2 and DataType are set, so every
                    // returned entry has both.
                    listAssembler.Add(asseblerItem);
                    // Resets the working list so the next entry starts from the full list again.
                    // Without this reset, the filters of one entry would carry over to the next.
                    types = listDPT;

                }
                catch (Exception e)
                {
                    // One failing entry aborts the whole import: the exception is printed and
                    // rethrown, and the entries built so far are lost.
                    Console.WriteLine(e);
                    throw;
                }
            }
            // The list is built completely before it is returned, so enumeration is not deferred.
            return listAssembler;
        }
        /// <summary>
        /// Returns the type for the first token that matches a rule, trying the rules top to
        /// bottom, and DPT_Switch when no rule matches. Each Single also throws when the Id appears
        /// more than once in listDPT.
        /// </summary>
        private static DatapointType FindEisType(string txt, IEnumerable<DatapointType> listDPT)
        {
            // Split breaks at whitespace. An entry from ImportData holds none, so the loop sees it
            // as a single token.
            var dpts = txt.Split();

            foreach (var item in dpts)
            {
                // Tokens with a colon are checked only against the colon rules, and tokens without
                // one only against the type-name rules. A colon token that matches no rule moves
                // on to the next token.
                if (item.Split(':').Length > 1)
                {
                    // Contains compares ordinally and is case-sensitive, so BDir:3 and bDir:2 are
                    // different rules.
                    if (item.Contains("BTNS-3:3"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Control_Blinds");
                    }
                    if (item.Contains("BDir:3"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Control_Dimming");
                    }
                    if (item.Contains("bDir:2"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Invert");
                    }
                    if (item.Contains("DB:5"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_OpenClose");
                    }
                    if (item.Contains("DT:2"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Ramp");
                    }
                    // DT:10 must be tested before DT:1, because a token holding DT:10 also
                    // contains DT:1 and would otherwise get DPT_Switch.
                    if (item.Contains("DT:10"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Ramp_Control");
                    }
                    // Any token containing DT:1, for example one holding DT:12, also returns here.
                    if (item.Contains("DT:1"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Switch");
                    }
                    if (item.Contains("DT:9"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Switch_Control");
                    }
                    // Tokens with bDir:1 or BDir:1 also land here, since both contain Dir:1.
                    if (item.Contains("Dir:1"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_UpDown");
                    }
                    if (item.Contains("NumberSize:8"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_PropDataType");
                    }
                    if (item.Contains("ValueSize:15"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_Acceleration_Angular");
                    }
                    if (item.Contains("ValueSize:14"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Tariff");
                    }
                    if (item.Contains("MB:16"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_4_Ucount");
                    }
                    if (item.Contains("BTNS-1:2"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Enable");
                    }
                    // Reached by Dir:2 tokens that do not contain bDir:2, for example one holding
                    // BDir:2; tokens with bDir:2 returned DPT_Invert above.
                    if (item.Contains("Dir:2"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Step");
                    }
                    // Tokens with BDir:3 already returned the same Id above, so this rule catches
                    // the remaining Dim:3 tokens.
                    if (item.Contains("Dim:3"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Control_Dimming");
                    }
                    if (item.Contains("Dz:9"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_HVACContrMode");
                    }
                }
                else
                {
                    // The type-name rules are tried in this order, with bool first.
                    if (item.Contains("bool"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Switch");
                    }
                    // ubyte and byte map to the same Id, so the order of these two rules does not
                    // change the result.
                    if (item.Contains("ubyte"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_1_Ucount");
                    }
                    if (item.Contains("byte"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_1_Ucount");
                    }
                    if (item.Contains("angle"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Angle");
                    }
                    // Any token holding long, ulong included, returns DPT_Value_4_Ucount here.
                    if (item.Contains("long_")||item.Contains("long"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_4_Ucount");
                    }
                    if (item.Contains("ulong"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_4_Ucount");
                    }
                    if (item.Contains("float"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_4_Ucount");
                    }
                    // ushort_, ushort and short all return DPT_Value_2_Ucount.
                    if (item.Contains("ushort_"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_2_Ucount");
                    }
                    if (item.Contains("ushort"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_2_Ucount");
                    }
                    if (item.Contains("short"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_2_Ucount");
                    }
                    // Matches any token containing int, for example uint, and returns
                    // DPT_Value_4_Ucount.
                    if (item.Contains("int_")||item.Contains("int"))
                    {
                        return listDPT.Single(s => s.Id == "DPT_Value_4_Ucount");
                    }
                }
            }

            // The fallback used when no token matches. It still throws if DPT_Switch is absent,
            // for example after case 3 has narrowed the list.
            return listDPT.Single(s => s.Id == "DPT_Switch");
        }
    }
}
