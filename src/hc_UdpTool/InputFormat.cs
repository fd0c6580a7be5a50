/*
 * Enumerates three input formats, ASCII, hex and binary, numbered 0 to 2.
 */
namespace hc_UdpTool
{
    //UdpTool相关定义
    enum InputFormat
    {
        ASCII = 0,
        HEX = 1,
        Binary = 2,
    }
}
