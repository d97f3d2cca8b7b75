namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;

    /// <summary>
    /// Enable client parameters
    /// </summary>
    public class HtpcEnableReq : IEncodable
    {
        /// <summary>
        /// Type of connection
        /// </summary>
        public byte ConType { get; private set; }
        
        /// <summary>
        /// HTS description
        /// </summary>
        public HtpcHtsContent Hts { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="HtpcEnableReq"/> class.
        /// </summary>
        /// <param name="conType">Used to initialize <see cref="P:ConType"/>.</param>
        /// <param name="hts">Used to initialize <see cref="P:Hts"/>.</param>
        public HtpcEnableReq(byte conType, HtpcHtsContent hts)
        {
            this.ConType = conType;
            this.Hts = hts;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.ConType);
            // HtpcHtsContent is padded to its own alignment after the one-byte ConType; with
            // alignment 2 one zero byte is inserted.
            while((data.Count % HtpcHtsContent.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            // No trailing padding is added; the block ends where the HTS content's own encoding
            // ends.
            data.Add(this.Hts.Encode());
	        return data;
        }
    }
}
