namespace Knx
{
    public class KnxConvertData
    {
        /// <summary>
        /// Takes the datapoint type and raw payload bytes of a telegram.
        /// </summary>
        public static string Data(hc_UdpTool.Knx.DPT.DatapointType type, byte[] data)
        {
            return null;
        }
    }
}
