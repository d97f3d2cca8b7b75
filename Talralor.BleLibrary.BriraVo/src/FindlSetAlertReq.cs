namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Request to set the peer device alert level
    /// </summary>
    public class FindlSetAlertReq : IEncodable
    {
        /// <summary>
        /// Requested alert level
        /// </summary>
        public byte AlertLvl { get; private set; }

        /// <param name="alertLvl">Requested alert level</param>
        public FindlSetAlertReq(byte alertLvl)
        {
            this.AlertLvl = alertLvl;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            // A single-byte message; the alignment loop never adds anything.
            var data = new DataBlock();
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.AlertLvl);
            return data;
        }
    }
}
