namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Configure the Authenticate Payload timeout. Need to be present in order take the feature into account.
    /// </summary>
    public class GapcSetLePingToCmd : IEncodable
    {
        public GapcOperation Operation { get; private set; }
        public ushort Timeout { get; private set; }


        public GapcSetLePingToCmd(GapcOperation operation, ushort timeout)
        {
            Operation = operation;
 Timeout = timeout;
        }
        

        /// <summary>
        /// A zero pad byte after Operation puts Timeout at offset 2, giving four bytes in all.
        /// </summary>
        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte)(int)Operation);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(Timeout);
            return b;
        }
    }
}
