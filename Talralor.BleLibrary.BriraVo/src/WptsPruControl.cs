/*
 * Holds five single-byte PRU control fields. They are read from a buffer in declaration order,
 * with the shared offset advancing by one per field, and encoded in the same order. Every
 * alignment involved is 1, so neither direction inserts padding.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptsPruControl : IEncodable {
        /// <summary>
        /// Every member is one byte wide, so the combined alignment evaluates to 1.
        /// </summary>
        public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1), 1); } }

        public Byte EnableOutput { get; private set; }

        public Byte EnableChargeIndicator { get; private set; }

        public Byte AdjustPowerCommand { get; private set; }

        public Byte Permission { get; private set; }

        public Byte TimeSet { get; private set; }

        public WptsPruControl(Byte enableOutput, Byte enableChargeIndicator, Byte adjustPowerCommand, Byte permission, Byte timeSet) {
            this.EnableOutput = enableOutput;
            this.EnableChargeIndicator = enableChargeIndicator;
            this.AdjustPowerCommand = adjustPowerCommand;
            this.Permission = permission;
            this.TimeSet = timeSet;
        }
        /// <summary>
        /// Consumes five consecutive bytes; on return, offset points just past TimeSet, ready for a
        /// following field.
        /// </summary>
        public WptsPruControl(byte[] data, ref int offset) {
            EnableOutput = (Byte) Utility.ReadUInt8(data, offset++);
            EnableChargeIndicator = (Byte) Utility.ReadUInt8(data, offset++);
            AdjustPowerCommand = (Byte) Utility.ReadUInt8(data, offset++);
            Permission = (Byte) Utility.ReadUInt8(data, offset++);
            TimeSet = (Byte) Utility.ReadUInt8(data, offset++);
        }

        /// <summary>
        /// The field order here must match the parsing constructor, so a round trip gives back the
        /// same values.
        /// </summary>
        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(EnableOutput);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(EnableChargeIndicator);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(AdjustPowerCommand);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(Permission);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(TimeSet);
            // align
            while (data.Count % Alignment != 0) {
                data.Add((byte)(0));
            }
            return data;
        }
    }
}
