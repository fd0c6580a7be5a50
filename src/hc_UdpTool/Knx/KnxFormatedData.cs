/*
 * Turns a raw byte array into display text chosen by a DatapointType Id. The constructor stores
 * the bytes and then formats them. DPTChange reformats the stored bytes for another type, and the
 * FormatedData setter raises a change notification. Data dispatches on the type's Id and reads the
 * value big-endian from fixed positions: mostly byte 7, bytes 6 and 7, or bytes 6 to 9. Ids
 * without a case give the text none.
 */
using System.IO;
using hc_UdpTool.Knx.DPT;

namespace hc_UdpTool.Knx
{
    class KnxFormatedData : ViewModelBase
    {
        #region private
        /// <summary>
        /// Values start at index 6, and byte 5 is read only for DPT_Value_Time2. Non-empty arrays
        /// therefore need at least 8 bytes, and the four-byte cases need 10.
        /// </summary>
        private byte[] _dataBytes;
        /// <summary>
        /// Set only through FormatedData, so that each change is announced.
        /// </summary>
        private string _formatedData;

        #endregion
        /// <summary>
        /// Создает форматированные данные для указанного типа данных.
        /// </summary>
        /// <param name="dpt">тип данных</param>
        /// <param name="data">данные</param>
        public KnxFormatedData(DatapointType dpt, byte[] data)
        {
            // DataBytes must be set before DPTChange, because Data formats whatever DataBytes
            // holds at that moment.
            DataBytes = data;
            DPTChange(dpt);
        }
        #region public
        /// <summary>
        /// Получает или задает инно-данные в виде байта в слове.
        /// </summary>
        public byte[] DataBytes
        {
            get { return _dataBytes; }
            // Assigning new bytes here does not refresh FormatedData. Call DPTChange afterwards to
            // reformat them.
            set { _dataBytes = value; }
        }
        /// <summary>
        /// Получает или задает инно-данные в виде
        /// читаемой строки.
        /// </summary>
        public string FormatedData
        {
            get { return _formatedData; }
            set
            {
                _formatedData = value;
                // The setter does not compare with the old text, so every assignment calls
                // OnPropertyChanged.
                OnPropertyChanged("FormatedData");
            }
        }
        /// <summary>
        /// Меняет тип даты.
        /// </summary>
        /// <param name="dpt">тип данных</param>
        public void DPTChange(DatapointType dpt)
        {
            FormatedData = Data(dpt, DataBytes);
        }

        #endregion
        /// <summary>
        /// The switch matches Id exactly and case-sensitively, and a null Id falls to default. A
        /// null type throws at type.Id, and a null data array throws when the MemoryStream is
        /// created.
        /// </summary>
        private static string Data(DatapointType type,byte[] data)
        {
            // Decodes the 16-bit float in bytes 6 and 7. Bit 15 is the sign, bits 11 to 14 are the
            // exponent and bits 0 to 10 are the mantissa. When the sign is set, the mantissa
            // becomes negative by subtracting 0x800. Example: 0x87FF gives mantissa 2047 - 2048 =
            // -1 and exponent 0, so the value is -0.01.
            double Float_2_DDS_MD(int length)
            {
                // Arrays shorter than 8 bytes decode as 0 instead of throwing.
                if (length < 8) return 0;
                var raw = (data[6] << 8) | data[7];
                var mantissa = raw & 0x07FF;
                if ((raw & 0x8000) == 0x8000) mantissa -= 0x0800;
                var exponent = (raw >> 11) & 0x0F;
                // value = 0.01 × mantissa × 2^exponent, so the largest exponent, 15, multiplies by
                // 32768.
                return 0.01 * mantissa * (1 << exponent);
            }

            // The stream and reader are created on every call, but only the fuel amount case reads
            // through them.
            using (var memStream = new MemoryStream(data))
            using (var reader = new BinaryReader(memStream))
            {
                switch (type.Id)
                {
                    case "DPT_Switch":
                        // Only a byte value of exactly 1 gives True; 0 and 2 both give False.
                        return (data[7] == 1).ToString();
                    case "DPT_Window_Door":
                        return (data[7] == 1).ToString();
                    case "DPT_SceneInfo":
                        // The two scene cases differ only for an empty array, which gives 0 here
                        // and an empty string for scene control. Example: byte 7 = 0x2A gives
                        // 0x2A.
                        return data.Length == 0 ? "0" : ("0x" + data[7].ToString("X2"));
                    case "DPT_SceneControl":
                        return data.Length != 0 ? ("0x" + data[7].ToString("X2")) : "";
                    case "DPT_Value_1_Ucount":
                        return data.Length == 0 ? "0" : data[7].ToString();
                    case "DPT_Value_Count":
                        // The unsigned sum of bytes 6 and 7, read as signed 16-bit. Example: 0xFF,
                        // 0xFE gives 65534, which is at least 32768, so the cast to short yields
                        // -2.
                        int count = (data[6] << 8) + data[7];
                        if (count >= 32768)
                        {
                            return ((short)count).ToString();
                        }
                        else
                        {
                            return count.ToString();
                        }
                    case "DPT_Scaling":
                        // Byte 7 is scaled from 0–255 to 0–100. Example: 128 gives 50.196…, shown
                        // as 50%.
                        return data.Length == 0 ? "0" : ((data[7] / 255.0) * 100.0).ToString("0.") + "%";
                    case "DPT_Angle":
                        // The same scaling to 0–360, so 255 gives 360 Grad.
                        return data.Length == 0 ? "0" : ((data[7] / 255.0) * 360.0).ToString("0.") + " Grad";
                    case "DPT_Value_2_Count":
                        // Signed 16-bit value from bytes 6 and 7.
                        int signedCount = data.Length >= 8 ? (short)((data[6] << 8) + data[7]) : (data.Length >= 7 ? (sbyte)data[6] : 0);
                        return signedCount.ToString();
                    case "DPT_TimeDelay":
                        // Byte 6 alone is used when the array has exactly 7 bytes.
                        int seconds = data.Length >= 8 ? (data[6] << 8) + data[7] : (data.Length >= 7 ? data[6] : 0);
                        // The seconds are split into hours, minutes and seconds, each padded to
                        // two digits. Example: 3725 gives 01:02:05.
                        return data.Length == 0 ? "0" : (((seconds / 3600) < 10 ? "0" + (seconds / 3600) : (seconds / 3600).ToString()) + ":" + (seconds / 60 % 60 < 10 ? "0" + (seconds / 60 % 60) : (seconds / 60 % 60).ToString()) + ":" + (seconds % 60 < 10 ? "0" + (seconds % 60) : (seconds % 60).ToString()));
                    case "DPT_Percent_V16":
                        // The raw unsigned 16-bit number with a percent sign and no scaling.
                        // Example: 0x01, 0x2C gives 300%.
                        return data.Length == 0 ? "0" : ((data[6] << 8) | data[7]).ToString() + "%";
                    case "DPT_Value_Temp":
                        // The 16-bit float, kept with its fraction. Example: 0x0C1A is shown as 21 °C.
                        return data.Length == 0 ? "0" : ((float)Float_2_DDS_MD(data.Length)).ToString() + " °C";
                    case "DPT_Value_Tempd":
                        // The same 16-bit float as the temperature case, but the cast to int drops
                        // the fractional part.
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " K";
                    case "DPT_Value_Tempa":
                        // The format keeps one to three decimals, so 21 shows as 21.0 and -0.01 as
                        // -0.01.
                        return data.Length == 0 ? "0" : Float_2_DDS_MD(data.Length).ToString("0.0##") + " K/h";
                    case "DPT_Value_Lux":
                        // The cases below that use the 16-bit float cast the result to int, so the
                        // fraction is dropped and the sign kept. Example: 21.5 is shown as "21".
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " Lux";
                    case "DPT_Value_Wsp":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " m/s";
                    case "DPT_Value_Pres":
                        // The pressure, power and volume flow cases keep the double's fraction,
                        // printed with the default ToString.
                        return data.Length == 0 ? "0" : Float_2_DDS_MD(data.Length).ToString() + " Pa";
                    case "DPT_Power":
                        return data.Length == 0 ? "0" : Float_2_DDS_MD(data.Length).ToString() + " kW";
                    case "DPT_Value_Volume_Flow":
                        return data.Length == 0 ? "0" : Float_2_DDS_MD(data.Length).ToString() + " l/h";
                    case "DPT_Rain_Amount":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " l/m²";
                    case "DPT_Value_Tempf":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " °F";
                    case "DPT_Value_Wsp_kmh":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " Km/h";
                    case "DPT_Value_Lightquantity":
                        // A four-byte big-endian value from bytes 6 to 9. It is computed before
                        // the empty check, so the array needs at least 10 bytes. Example: 00 01 00
                        // 00 gives 65536, and a first byte of 0x80 or more yields a negative int.
                        int lightQuantity = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : lightQuantity.ToString() + " Lux";
                    case "DPT_Value_DecimalFactor":
                        int decimalFactor = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : decimalFactor.ToString() + " Ω";
                    case "DPT_FuelAmount":
                        // Signed 16-bit value from bytes 6 and 7.
                        memStream.Position = 6;
                        // The signed high byte times 256, plus the unsigned low byte. Example:
                        // 0xFF, 0x38 gives -256 + 56 = -200 l.
                        int fuelAmount = data.Length < 8 ? 0 : 256 * reader.ReadSByte() + reader.ReadByte();
                        return data.Length == 0 ? "0" : fuelAmount + " l";
                    case "DPT_Value_4_Ucount":
                        // Only the low four bits of byte 7 are shown. Example: 0x2B gives 11.
                        return data.Length == 0 ? "0" : ((data[7] & 15)).ToString();
                    case "DPT_Tariff":
                        return data.Length == 0 ? "0" : data[7].ToString();
                    case "DPT_Volume":
                        int volume = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : volume.ToString() + " l";
                    case "DPT_Value_Amplitude":
                        int amplitude = (data[6] << 8) + data[7];
                        return data.Length == 0 ? "0" : ((uint)(((amplitude & 32768) == 32768) ? (double)(amplitude | -65536) : amplitude)).ToString();
                    case "DPT_Value_Power":
                        int power = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : power.ToString() + " kW";
                    case "DPT_Value_DeltaVolumeFlow":
                        int deltaVolumeFlow = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : deltaVolumeFlow.ToString() + " l/h";
                    case "DPT_ActiveEnergy":
                        int activeEnergy = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : activeEnergy.ToString() + " Wh";
                    case "DPT_ApparantEnergy":
                        int apparantEnergy = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : apparantEnergy.ToString() + " VAh";
                    case "DPT_ReactiveEnergy":
                        int reactiveEnergy = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : reactiveEnergy.ToString() + " VARh";
                    case "DPT_Value_Time1":
                        // Byte 6 shifted left by 6, plus the top six bits of byte 7. Example:
                        // 0x01, 0x08 gives 64 + 2 = 66 s.
                        return data.Length == 0 ? "0" : ((data[6] << 6) + (data[7] >> 2)).ToString() + " s";
                    case "DPT_Value_Time2":
                        // Byte 5 shifted left by 14 is added to the Time1 value times 0.0625, and
                        // the sum is truncated to uint. Example: bytes 5 to 7 = 0x00, 0x01, 0x00
                        // give 64 × 0.0625 = 4ms.
                        return data.Length == 0 ? "0" : ((uint)((data[5] << 14) + ((data[6] << 6) + (data[7] >> 2)) * 0.0625)).ToString() + "ms";
                    case "DPT_LongTimePeriod":
                        int longTimePeriod = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : longTimePeriod.ToString() + " s";
                    case "DPT_LongTime":
                        int longTime = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : longTime.ToString() + " s";
                    case "DPT_Value_Acceleration":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " m²/s";
                    case "DPT_Value_Acceleration_Angular":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " rad²/s";
                    case "DPT_Value_ActivationEnergy":
                        int activationEnergy = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : activationEnergy.ToString() + " J/mol";
                    case "DPT_Value_Activity":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " s^-1";

                    case "DPT_Value_AirQuality":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " ppm";
                    case "DPT_Value_AbsoluteHumidity":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " rho s^-1";
                    case "DPT_Value_Length":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " m";
                    case "DPT_Value_Length_mm":
                        // This and the next two cases show byte 7 unscaled with a unit.
                        return data.Length == 0 ? "0" : data[7].ToString() + " mm";
                    case "DPT_UElCurrentmA":
                        return data.Length == 0 ? "0" : data[7].ToString() + " mA";
                    case "DPT_Brightness":
                        return data.Length == 0 ? "0" : data[7].ToString() + " Cd";
                    case "DPT_Value_Current":
                        int current = (data[6] << 8) + data[7];
                        // A set bit 15 means negative, and the OR with -65536 sign-extends it.
                        // Example: 0xFF, 0xFF gives -1 A.
                        return data.Length == 0 ? "0" : ((current & 32768) == 32768 ? (double)(current | -65536) : current).ToString() + " A";
                    case "DPT_Mass":
                        // Always 0, whatever the bytes.
                        return "0";
                    case "DPT_Value_Neutron_flux":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " 1/m²/s";
                    case "DPT_Value_Habitance":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " H";
                    case "DPT_Value_Electric_charge":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " mm³/m";
                    case "DPT_Value_Long_delta_timesec":
                        int longDeltaTime = (data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                        return data.Length == 0 ? "0" : longDeltaTime.ToString() + " s";
                    case "DPT_Value_Volume_liquar_litre":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " mm³";
                    case "DPT_AngleDeg":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " °";

                    case "DPT_Value_Heat_Flow_Rateo":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " J/s";
                    case "DPT_Value_Heat_Quantity":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " J";
                    case "DPT_Value_Imitance":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " F";
                    case "DPT_Value_Force":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " N";
                    case "DPT_Absolute_ Temperature":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " K";

                    case "DPT_Value_Stress":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " N/m²";
                    case "DPT_Value_Surface_Tension":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " N/m";
                    case "DPT_Value_Common_Temperature_Coef":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " 1/K";
                    case "DPT_Value_Thermal_capacity":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " J/K";
                    case "DPT_Value_Thermal_Conductivity":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " W/mK";
                    case "DPT_Value_ThermoelectricPower":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " V/K";
                    case "DPT_Value_Flux_Density":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " Wb/m²";
                    case "DPT_Value_Dielectric_Flux_surface_Density":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " C/m²";
                    case "DPT_Value_Electric_Conductivity":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " S/m";
                    case "DPT_Value_Electric_Voltage":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " V";
                    case "DPT_Value_Electric_Field_Strength":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " V/m";
                    case "DPT_Value_Electric_Flux":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " C";
                    case "DPT_Value_Electric_Displacement":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " C/m²";
                    case "DPT_Value_Electric_Conductance":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " S";
                    case "DPT_Value_Electrical_Resistance":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " Ω";
                    case "DPT_Value_Electric_Charge_Density":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " C/m³";
                    case "DPT_Value_Energy_density":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + " J/m³";
                    case "DPT_Value_Amount_of_substance":
                        return data.Length == 0 ? "0" : ((int)Float_2_DDS_MD(data.Length)).ToString() + "mol";
                    default:
                        // Any Id without a case gives none, including Ids such as DPT_Bool that
                        // ImportData can keep.
                        return "none";
                }
            }
        }
    }
}
