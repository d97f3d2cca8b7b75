/*
 * Reads a connection index byte and then a status byte from a received buffer, moving the caller's
 * offset forward by two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpsMeasSendRsp
    {
        byte conidx;
        public byte Conidx { get { return conidx; } private set { conidx = value; } }
        byte status;
        public byte Status { get { return status; } private set { status = value; } }
        public BlpsMeasSendRsp(byte[] data,ref int offset)
        {
             Conidx = Utility.ReadUInt8(data,offset++);
             Status = Utility.ReadUInt8(data,offset++);
        }
    }
}
