namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Write scan interval window value for optimized power consumption
    /// </summary>
    public class ScppcScanIntvWdWrReq : IEncodable
    {

        /// <summary>
        /// LE Scan Interval and LE Scan Window
        /// </summary>
        public ScppScanIntvWd ScanIntvWd { get; private set; }

        public ScppcScanIntvWdWrReq(ScppScanIntvWd scanIntvWd)
        {
            ScanIntvWd = scanIntvWd;
        }

        /// <summary>
        /// The block starts empty, so the alignment loop adds nothing and the result is the encoded
        /// interval and window.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while (block.Count % ScppScanIntvWd.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(ScanIntvWd.Encode());
            return block;
        }

    }
}
