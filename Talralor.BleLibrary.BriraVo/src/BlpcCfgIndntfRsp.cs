/*
 * Reads one status byte from a received buffer at offset and moves the caller's offset forward by
 * one through the ref parameter.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcCfgIndntfRsp
    {
        byte status;
        public byte Status { get { return status; } private set { status = value; } }
        public BlpcCfgIndntfRsp(byte[] data,ref int offset)
        {
             Status = Utility.ReadUInt8(data,offset++);
        }
    }
}
