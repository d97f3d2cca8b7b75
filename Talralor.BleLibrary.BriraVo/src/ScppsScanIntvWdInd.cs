using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Scan interval window value from peer device
    /// </summary>
    public class ScppsScanIntvWdInd
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// LE Scan Interval and LE Scan Window
        /// </summary>
        public ScppScanIntvWd ScanIntvWd { get; private set; }

        /// <summary>
        /// After the connection byte the offset is aligned to two, so the interval starts at offset
        /// 2 when reading from 0.
        /// </summary>
        public ScppsScanIntvWdInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            offset = (offset + ScppScanIntvWd.Alignment - 1) / ScppScanIntvWd.Alignment * ScppScanIntvWd.Alignment;
            ScanIntvWd = new ScppScanIntvWd(data, ref offset);
        }

    }
}
