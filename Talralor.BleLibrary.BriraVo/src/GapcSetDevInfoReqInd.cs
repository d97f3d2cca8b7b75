/*
 * Decodes a device info set request: a one-byte operation followed by a device info value.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// ="GAPC_SET_DEV_INFO_REQ_IND"=
    /// </summary>
    public class GapcSetDevInfoReqInd
    {
        public GapcOperation Req { get; private set; }
        public GapcDevInfoVal Info { get; private set; }


        public GapcSetDevInfoReqInd(byte[] data, ref int offset)
        {
            Req = (GapcOperation)Utility.ReadUInt8( data, offset++);
            // Skips pad bytes after Req so the info value begins on its own alignment boundary.
            offset = (offset + GapcDevInfoVal.Alignment - 1) / GapcDevInfoVal.Alignment * GapcDevInfoVal.Alignment;
            Info = new GapcDevInfoVal(data, ref offset);
        }
    }
}
