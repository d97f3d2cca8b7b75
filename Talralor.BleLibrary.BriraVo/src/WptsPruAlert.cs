/*
 * Holds a single Alert byte. It can be parsed from a buffer, which moves the shared offset by one,
 * or encoded back.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptsPruAlert : IEncodable {
        /// <summary>
        /// Reduces to 1, so the trailing pad in Encode never adds bytes.
        /// </summary>
        public static int Alignment { get { return Math.Max(1, 1); } }

        public Byte Alert { get; private set; }

        public WptsPruAlert(Byte alert) {
            this.Alert = alert;
        }
        /// <summary>
        /// Reads at the current offset, then advances it by one for whatever field follows.
        /// </summary>
        public WptsPruAlert(byte[] data, ref int offset) {
            Alert = (Byte) Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(Alert);
            // align
            while (data.Count % Alignment != 0) {
                data.Add((byte)(0));
            }
            return data;
        }
    }
}
