namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Confirmation of Bond request from stack.
    /// </summary>
    public class GapcBondCfm : IEncodable
    {
        /// <summary>
        /// Request type the application is confirming.
        /// </summary>
        public GapcBond Request { get; private set; }
        /// <summary>
        /// Accept/Reject
        /// </summary>
        public byte Accept { get; private set; }
        /// <summary>
        /// Parameters
        /// </summary>
        public GapcBondCfmData Data { get; private set; }

        /// <param name="request">Request type the application is confirming.</param>
        /// <param name="accept">Accept/Reject</param>
        /// <param name="data">Parameters</param>
        public GapcBondCfm(GapcBond request, byte accept, GapcBondCfmData data)
        {
            this.Request = request;
            this.Accept = accept;
            this.Data = data;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            // Request byte, accept byte, padding up to the alignment of the confirm data, then the
            // confirm data.
            var data = new DataBlock();
            data.Add((byte)(this.Request));
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.Accept);
            while (data.Count % GapcBondCfmData.Alignment != 0) {
                data.Add((byte)0);
            }
            // Only the member chosen by the constructor is encoded, so its size decides the
            // message length.
            data.Add(this.Data.Encode());
            return data;
        }
    }
}
