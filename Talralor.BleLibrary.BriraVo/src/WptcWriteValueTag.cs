/*
 * Write-side union limited to a PRU control record, a PTU static record or a 16-bit AlertCcc
 * value. Typed constructors fix WhichOne and clear the other members, and Encode emits only the
 * member WhichOne names. The byte-array constructor tries all three kinds at the caller's offset
 * without advancing it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class WptcWriteValueTag : IEncodable {
        /// <summary>
        /// WptcWriteCmd pads its buffer to this before appending the union.
        /// </summary>
        public static int Alignment { get { return 2; } }

        public WptcPruControl PruCtrl { get; private set; }

        public WptcPtuStatic PtuStatic { get; private set; }

        public ushort AlertCcc { get; private set; }

        public WptcWriteValueTag(WptcPruControl pruCtrl) {
            this.WhichOne = WhichOneEnum.PruCtrl;
            this.PruCtrl = pruCtrl;
            this.PtuStatic = null;
            this.AlertCcc = 0;
        }
        public WptcWriteValueTag(WptcPtuStatic ptuStatic) {
            this.WhichOne = WhichOneEnum.PtuStatic;
            this.PtuStatic = ptuStatic;
            this.PruCtrl = null;
            this.AlertCcc = 0;
        }
        /// <summary>
        /// The other constructors also store 0 in AlertCcc, so a zero here is distinguishable only
        /// through WhichOne.
        /// </summary>
        public WptcWriteValueTag(ushort alertCcc) {
            this.WhichOne = WhichOneEnum.AlertCcc;
            this.AlertCcc = alertCcc;
            this.PruCtrl = null;
            this.PtuStatic = null;
        }

        private enum WhichOneEnum {
            PruCtrl,
            PtuStatic,
            AlertCcc,
        }

        private WhichOneEnum WhichOne;
        /// <summary>
        /// Each kind parses from a preO copy, which keeps the caller's offset fixed so all kinds
        /// read from the same start. A failed parse leaves that member at its default, and the
        /// exception is dropped.
        /// </summary>
        public WptcWriteValueTag(byte[] data, ref int offset) {
            try {
                int preO = offset;
                PruCtrl = new WptcPruControl(data, ref preO);
            }
            catch { }
            try {
                int preO = offset;
                PtuStatic = new WptcPtuStatic(data, ref preO);
            }
            catch { }
            try {
                // Even-rounded start for the 16-bit read: offset 3 becomes 4, offset 2 stays 2.
                int preO = (offset + 1) / 2 * 2;
                AlertCcc = Utility.ReadUInt16LittleEndian(data, preO);
            }
            catch { }
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            var tmp = new DataBlock();
            // Encodes only the selected member; a null record given to a typed constructor throws
            // here.
            switch (WhichOne) {
                case WhichOneEnum.PruCtrl:
                    tmp = PruCtrl.Encode();
                    break;
                case WhichOneEnum.PtuStatic:
                    tmp = PtuStatic.Encode();
                    break;
                case WhichOneEnum.AlertCcc:
                    tmp.Add(AlertCcc);
                    break;
            }
            data.Add(tmp);
            // zero-pad to the size of the beloning union
            for (int i = tmp.Count; i < 0; i++) {
                data.Add((byte)(0));
            }
            return data;
        }
    }
}
