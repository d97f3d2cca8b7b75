/*
 * Carries the LE scan interval and LE scan window as two ushorts. Both are read and written at
 * even offsets. ScppsScanIntvWdInd and ScppcScanIntvWdWrReq align to Alignment before delegating
 * here.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// LE Scan Interval and LE Scan Window
    /// </summary>
    public class ScppScanIntvWd : IEncodable
    {

        public static int Alignment
        {
            // Largest member size: max(max(1, 2), 2) = 2.
            get { return Math.Max(Math.Max(sizeof(byte), sizeof(ushort)), sizeof(ushort)); }
        }

        /// <summary>
        /// LE Scan Interval Information
        /// </summary>
        public ushort LeScanIntv { get; private set; }

        /// <summary>
        /// LE Scan Window Information
        /// </summary>
        public ushort LeScanWindow { get; private set; }

        public ScppScanIntvWd(ushort leScanIntv, ushort leScanWindow)
        {
            LeScanIntv = leScanIntv;
            LeScanWindow = leScanWindow;
        }

        /// <summary>
        /// Starting at offset 1, the offset is rounded to 2. The interval is read from bytes 2–3,
        /// the window from bytes 4–5, and the offset is left at 6.
        /// </summary>
        public ScppScanIntvWd(byte[] data, ref int offset)
        {
            offset = (offset + sizeof(ushort) - 1) / sizeof(ushort) * sizeof(ushort);
            LeScanIntv = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + sizeof(ushort);
            offset = (offset + sizeof(ushort) - 1) / sizeof(ushort) * sizeof(ushort);
            LeScanWindow = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + sizeof(ushort);
        }

        public DataBlock Encode()
        {
            var block = new DataBlock();
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(LeScanIntv);
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(LeScanWindow);
            // Pads the tail so the encoded block ends on an Alignment boundary, matching the
            // struct's size.
            while (block.Count % Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }

    }
}
