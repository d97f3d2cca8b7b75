namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent back to the profile manager after receiving a device info confirmation. User has to validate
    /// the attributes in this event in order to reply successfully to the GAPC_SET_DEV_INFO_REQ_IND_INFO event
    /// </summary>
    public class GapcSetDevInfoCfm
    {
        public GapcOperation Req { get; private set; }
        public byte Status { get; private set; }


        /// <summary>
        /// Two one-byte fields read in order; offset advances by two.
        /// </summary>
        public GapcSetDevInfoCfm(byte[] data, ref int offset)
        {
            Req = (GapcOperation)Utility.ReadUInt8( data, offset++);
 Status = Utility.ReadUInt8( data, offset++);
        }
    }
}
