/*
 * Holds one of several value kinds: a PRU control, PTU static, PRU static, PRU dynamic, PRU alert
 * or mode transition record, or a bare 16-bit AlertCcc value, and turns the selected one into
 * bytes. Each typed constructor records its kind in WhichOne and clears the other members. Encode
 * switches on WhichOne and emits only that member. The byte-array constructor instead tries to
 * read every kind from the same starting offset and keeps whichever parses succeed; it never moves
 * the caller's offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class WptcValueIndTag : IEncodable {
        /// <summary>
        /// An enclosing record can pad its offset to this before the union; 2 suits the 16-bit
        /// AlertCcc member.
        /// </summary>
        public static int Alignment { get { return 2; } }

        public WptcPruControl PruCtrl { get; private set; }

        public WptcPtuStatic PtuStatic { get; private set; }

        public WptcPruStatic PruStatic { get; private set; }

        public WptcPruDynamic PruDynamic { get; private set; }

        public WptcPruAlert PruAlert { get; private set; }

        public WptcPruModeTransition PruModeTransition { get; private set; }

        public ushort AlertCcc { get; private set; }

        /// <summary>
        /// Each typed constructor sets WhichOne to its own kind, nulls the other record members and
        /// zeroes AlertCcc, so only the chosen member holds data.
        /// </summary>
        public WptcValueIndTag(WptcPruControl pruCtrl) {
            this.WhichOne = WhichOneEnum.PruCtrl;
            this.PruCtrl = pruCtrl;
            this.PtuStatic = null;
            this.PruStatic = null;
            this.PruDynamic = null;
            this.PruAlert = null;
            this.PruModeTransition = null;
            this.AlertCcc = 0;
        }
        public WptcValueIndTag(WptcPtuStatic ptuStatic) {
            this.WhichOne = WhichOneEnum.PtuStatic;
            this.PtuStatic = ptuStatic;
            this.PruCtrl = null;
            this.PruStatic = null;
            this.PruDynamic = null;
            this.PruAlert = null;
            this.PruModeTransition = null;
            this.AlertCcc = 0;
        }
        public WptcValueIndTag(WptcPruStatic pruStatic) {
            this.WhichOne = WhichOneEnum.PruStatic;
            this.PruStatic = pruStatic;
            this.PruCtrl = null;
            this.PtuStatic = null;
            this.PruDynamic = null;
            this.PruAlert = null;
            this.PruModeTransition = null;
            this.AlertCcc = 0;
        }
        public WptcValueIndTag(WptcPruDynamic pruDynamic) {
            this.WhichOne = WhichOneEnum.PruDynamic;
            this.PruDynamic = pruDynamic;
            this.PruCtrl = null;
            this.PtuStatic = null;
            this.PruStatic = null;
            this.PruAlert = null;
            this.PruModeTransition = null;
            this.AlertCcc = 0;
        }
        public WptcValueIndTag(WptcPruAlert pruAlert) {
            this.WhichOne = WhichOneEnum.PruAlert;
            this.PruAlert = pruAlert;
            this.PruCtrl = null;
            this.PtuStatic = null;
            this.PruStatic = null;
            this.PruDynamic = null;
            this.PruModeTransition = null;
            this.AlertCcc = 0;
        }
        public WptcValueIndTag(WptcPruModeTransition pruModeTransition) {
            this.WhichOne = WhichOneEnum.PruModeTransition;
            this.PruModeTransition = pruModeTransition;
            this.PruCtrl = null;
            this.PtuStatic = null;
            this.PruStatic = null;
            this.PruDynamic = null;
            this.PruAlert = null;
            this.AlertCcc = 0;
        }
        /// <summary>
        /// AlertCcc is a value type and cannot be null, and every other constructor stores 0 in it,
        /// so a real AlertCcc of 0 is told apart only through WhichOne.
        /// </summary>
        public WptcValueIndTag(ushort alertCcc) {
            this.WhichOne = WhichOneEnum.AlertCcc;
            this.AlertCcc = alertCcc;
            this.PruCtrl = null;
            this.PtuStatic = null;
            this.PruStatic = null;
            this.PruDynamic = null;
            this.PruAlert = null;
            this.PruModeTransition = null;
        }

        private enum WhichOneEnum {
            PruCtrl,
            PtuStatic,
            PruStatic,
            PruDynamic,
            PruAlert,
            PruModeTransition,
            AlertCcc,
        }

        /// <summary>
        /// Only the typed constructors assign this; Encode reads it to pick the member to
        /// serialize.
        /// </summary>
        private WhichOneEnum WhichOne;
        /// <summary>
        /// Each attempt parses from a local copy preO, so the ref offset passed in never advances
        /// and every kind starts at the same byte. A kind whose parse throws is left at its
        /// default, and the exception is discarded.
        /// </summary>
        public WptcValueIndTag(byte[] data, ref int offset) {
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
                int preO = offset;
                PruStatic = new WptcPruStatic(data, ref preO);
            }
            catch { }
            try {
                int preO = offset;
                PruDynamic = new WptcPruDynamic(data, ref preO);
            }
            catch { }
            try {
                int preO = offset;
                PruAlert = new WptcPruAlert(data, ref preO);
            }
            catch { }
            try {
                int preO = offset;
                PruModeTransition = new WptcPruModeTransition(data, ref preO);
            }
            catch { }
            try {
                // Rounds up to an even offset before the 16-bit read, e.g. offset 5 becomes 6
                // while 4 stays 4; if the read throws, AlertCcc stays 0.
                int preO = (offset + 1) / 2 * 2;
                AlertCcc = Utility.ReadUInt16LittleEndian(data, preO);
            }
            catch { }
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            var tmp = new DataBlock();
            // Only the member named by WhichOne is encoded; a null record passed to a typed
            // constructor fails here with a NullReferenceException.
            switch (WhichOne) {
                case WhichOneEnum.PruCtrl:
                    tmp = PruCtrl.Encode();
                    break;
                case WhichOneEnum.PtuStatic:
                    tmp = PtuStatic.Encode();
                    break;
                case WhichOneEnum.PruStatic:
                    tmp = PruStatic.Encode();
                    break;
                case WhichOneEnum.PruDynamic:
                    tmp = PruDynamic.Encode();
                    break;
                case WhichOneEnum.PruAlert:
                    tmp = PruAlert.Encode();
                    break;
                case WhichOneEnum.PruModeTransition:
                    tmp = PruModeTransition.Encode();
                    break;
                case WhichOneEnum.AlertCcc:
                    tmp.Add(AlertCcc);
                    break;
            }
            // The member's bytes go into a fresh block, so the result starts directly with its
            // encoding and has no leading padding.
            data.Add(tmp);
            // zero-pad to the size of the beloning union
            for (int i = tmp.Count; i < 0; i++) {
                data.Add((byte)(0));
            }
            return data;
        }
    }
}
