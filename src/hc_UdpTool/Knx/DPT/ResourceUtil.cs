namespace hc_UdpTool.Knx.DPT
{
    public class ResourceUtil
    {
        /// <summary>
        /// Manifest name of a file embedded beside Reader (the project gives them this namespace
        /// as their prefix).
        /// </summary>
        public static string GetResourcePath(string file)
        {
            return typeof(ResourceUtil).Namespace + "." + file;
        }
    }
}
