namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent when the request to change the PHY has been accepted. It indicates which PHY will be used
    /// for transmission and reception, note that these can be asymmetric.
    /// </summary>
    public class GapcLePhyInd
    {
        public GapRate TxRate { get; private set; }
        public GapRate RxRate { get; private set; }


        /// <summary>
        /// Reads two single-byte fields back to back with no padding, so offset advances by exactly
        /// two.
        /// </summary>
        public GapcLePhyInd(byte[] data, ref int offset)
        {
             TxRate = (GapRate)Utility.ReadUInt8( data, offset++);
 RxRate = (GapRate)Utility.ReadUInt8( data, offset++);
        }
    }
}
