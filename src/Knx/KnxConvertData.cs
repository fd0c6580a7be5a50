namespace Knx
{
    public class KnxConvertData
    {
        /// <summary>
        /// Takes the datapoint type and raw payload bytes of a telegram and returns the text
        /// KnxFormatedData gives them.
        /// </summary>
        public static string Data(hc_UdpTool.Knx.DPT.DatapointType type, byte[] data)
        {
            return new hc_UdpTool.Knx.KnxFormatedData(type, data).FormatedData;
        }
    }
}
