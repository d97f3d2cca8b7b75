/*
 * Decodes a completion event as two consecutive bytes, the operation code and then the status
 * code. The offset moves forward by two with no alignment step.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmCmpEvt
    {
        public GapmOperationFlags Operation { get; private set; }

        public HostStackErrorCode Status { get; private set; }

        public GapmCmpEvt(byte[] data, ref int offset)
        {
            this.Operation = (GapmOperationFlags)Utility.ReadUInt8(data, offset++);

            this.Status = (HostStackErrorCode)Utility.ReadUInt8(data, offset++);
        }
    }
}
