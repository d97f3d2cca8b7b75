/*
 * Holds a configuration record of seven single-byte fields followed by four 16-bit fields, and
 * converts it to and from bytes. The parsing constructor reads the fields in declaration order
 * from a shared offset. Before each 16-bit read it rounds the offset up to an even position, and
 * it leaves offset just past the last field. Encode writes the same order, padding with zero bytes
 * to an even length before each 16-bit field and at the end.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptsDbCfg : IEncodable {
        /// <summary>
        /// The nested Max calls reduce to 2, the largest member alignment, which comes from the
        /// ushort fields.
        /// </summary>
        public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1), 1), 1), 1), 2), 2), 2), 2); } }

        public Byte DeltaR1ValuePresent { get; private set; }

        public Byte ProtocolRevision { get; private set; }

        public Byte PruCategory { get; private set; }

        public Byte PruInformation { get; private set; }

        public Byte HardwareRev { get; private set; }

        public Byte FirmwareRev { get; private set; }

        public Byte PrectMax { get; private set; }

        public ushort VrectMinStatic { get; private set; }

        public ushort VrectHighStatic { get; private set; }

        public ushort VrectSet { get; private set; }

        public ushort DeltaR1Value { get; private set; }

        public WptsDbCfg(Byte deltaR1ValuePresent, Byte protocolRevision, Byte pruCategory, Byte pruInformation, Byte hardwareRev, Byte firmwareRev, Byte prectMax, ushort vrectMinStatic, ushort vrectHighStatic, ushort vrectSet, ushort deltaR1Value) {
            this.DeltaR1ValuePresent = deltaR1ValuePresent;
            this.ProtocolRevision = protocolRevision;
            this.PruCategory = pruCategory;
            this.PruInformation = pruInformation;
            this.HardwareRev = hardwareRev;
            this.FirmwareRev = firmwareRev;
            this.PrectMax = prectMax;
            this.VrectMinStatic = vrectMinStatic;
            this.VrectHighStatic = vrectHighStatic;
            this.VrectSet = vrectSet;
            this.DeltaR1Value = deltaR1Value;
        }
        /// <summary>
        /// Starting at offset 0, the bytes fill positions 0 to 6. Offset 7 is then rounded to 8,
        /// the four ushorts occupy 8 to 15, and offset ends at 16. Starting at 1 instead, the bytes
        /// fill 1 to 7 and nothing is skipped, because 8 is already even.
        /// </summary>
        public WptsDbCfg(byte[] data, ref int offset) {
            DeltaR1ValuePresent = (Byte) Utility.ReadUInt8(data, offset++);
            ProtocolRevision = (Byte) Utility.ReadUInt8(data, offset++);
            PruCategory = (Byte) Utility.ReadUInt8(data, offset++);
            PruInformation = (Byte) Utility.ReadUInt8(data, offset++);
            HardwareRev = (Byte) Utility.ReadUInt8(data, offset++);
            FirmwareRev = (Byte) Utility.ReadUInt8(data, offset++);
            PrectMax = (Byte) Utility.ReadUInt8(data, offset++);
            // align
            offset = (offset + 1) / 2 * 2;
            VrectMinStatic = (ushort) Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // align
            offset = (offset + 1) / 2 * 2;
            VrectHighStatic = (ushort) Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // align
            offset = (offset + 1) / 2 * 2;
            VrectSet = (ushort) Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // align
            offset = (offset + 1) / 2 * 2;
            // DeltaR1Value is read whatever DeltaR1ValuePresent holds.
            DeltaR1Value = (ushort) Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(DeltaR1ValuePresent);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(ProtocolRevision);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(PruCategory);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(PruInformation);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(HardwareRev);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(FirmwareRev);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(PrectMax);
            // align
            while (data.Count % 2 != 0) {
                data.Add((byte)(0));
            }
            data.Add(VrectMinStatic);
            // align
            while (data.Count % 2 != 0) {
                data.Add((byte)(0));
            }
            data.Add(VrectHighStatic);
            // align
            while (data.Count % 2 != 0) {
                data.Add((byte)(0));
            }
            data.Add(VrectSet);
            // align
            while (data.Count % 2 != 0) {
                data.Add((byte)(0));
            }
            // DeltaR1Value is written whatever DeltaR1ValuePresent holds.
            data.Add(DeltaR1Value);
            // align
            while (data.Count % Alignment != 0) {
                data.Add((byte)(0));
            }
            return data;
        }
    }
}
