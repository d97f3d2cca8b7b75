/*
 * HDLC frame type codes, where only Data (0x20) is defined.
 */
namespace ComLib.Protocol
{
    public enum HdlcFrameId
    {
        Data = 0x20
    }
}
