namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Request to set the value for the requested characteristic.
    /// </summary>
    public class DissSetValueReq : IEncodable
    {
        /// <summary>
        /// Value to set
        /// </summary>
        public byte Value { get; private set; }
        /// <summary>
        /// Length
        /// </summary>
        public byte Length { get; private set; }
        /// <summary>
        /// Characteristic value
        /// </summary>
        public ByteArray Data { get; private set; }

        /// <param name="value">Value to set</param>
        /// <param name="length">Length</param>
        /// <param name="data">Characteristic value</param>
        public DissSetValueReq(byte value, byte length, ByteArray data)
        {
            this.Value = value;
            this.Length = length;
            this.Data = data;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            // Builds the request as value, length, then padding up to the array's alignment, then
            // the characteristic bytes.
            var data = new DataBlock();
            // Every count is a multiple of 1, so these byte-field loops never add padding; they
            // only mark the field boundaries.
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.Value);
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.Length);
            // Pads after the two header bytes so the data starts where the receiver, which aligns
            // the same way, expects it.
            while (data.Count % ByteArray.Alignment != 0) {
                data.Add((byte)0);
            }
            // Length is sent exactly as given and is never checked against the size of Data.
            data.Add(this.Data.Encode());
            return data;
        }
    }
}
