namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Pairing procedure information
    /// </summary>
    public class GapcBondCmd : IEncodable
    {
        /// <summary>
        /// Operation
        /// </summary>
        public GapcOperation Operation { get; private set; }
        /// <summary>
        /// Pairing Features
        /// </summary>
        public GapcPairing Pairing { get; private set; }

        /// <param name="operation">Operation</param>
        /// <param name="pairing">Pairing Features</param>
        public GapcBondCmd(GapcOperation operation, GapcPairing pairing)
        {
            this.Operation = operation;
            this.Pairing = pairing;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            data.Add((byte)(this.Operation));
            while (data.Count % GapcPairing.Alignment != 0) {
                data.Add((byte)0);
            }
            data.Add(this.Pairing.Encode());
            return data;
        }
    }
}
