/*
 * Holds one of five bond-confirmation payloads: pairing features, an LTK, a CSRK or TK key, an
 * IRK, or OOB data. Each typed constructor records its kind in data_type and leaves the other four
 * properties null. Encode writes only that payload, with no tag or padding of its own. The
 * byte-parsing constructor instead tries to decode every kind from the same start position and
 * keeps each one that parses, so several properties can be set at once.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Confirmation data.
    /// </summary>
    public class GapcBondCfmData : IEncodable
    {
        /// <summary>
        /// A value of 1 means the enclosing confirmation message adds no padding before this
        /// payload.
        /// </summary>
        public static int Alignment
        {
            get { return ((int)1); }
        }

        /// <summary>
        /// Peer pairing features
        /// </summary>
        public GapcPairing PairingFeat { get; private set; }
        /// <summary>
        /// Local LTK
        /// </summary>
        public GapcLtk Ltk { get; private set; }
        /// <summary>
        /// Remote CSRK
        /// </summary>
        public GapSecKey CsrkOrTk { get; private set; }
        /// <summary>
        /// Remote IRK
        /// </summary>
        public GapcIrk Irk { get; private set; }
        /// <summary>
        /// Temporary Key Exchange for Legacy Pairing
        /// </summary>
        public GapcOob Oob { get; private set; }

        enum DataType {
            pairingFeat,
            ltk,
            csrkOrTk,
            irk,
            oob,
        }

        /// <summary>
        /// Selects the branch in Encode. Only the typed constructors assign it, so after the
        /// parsing constructor it keeps its default, pairingFeat.
        /// </summary>
        private DataType data_type;

        /// <param name="pairingFeat">Peer pairing features</param>
        public GapcBondCfmData(GapcPairing pairingFeat)
        {
            // The tag and its matching property are set together, so Encode reads the payload this
            // constructor supplied.
            this.data_type = DataType.pairingFeat;
            this.PairingFeat = pairingFeat;
            this.Ltk = null;
            this.CsrkOrTk = null;
            this.Irk = null;
            this.Oob = null;
        }

        /// <param name="ltk">Local LTK</param>
        public GapcBondCfmData(GapcLtk ltk)
        {
            this.data_type = DataType.ltk;
            this.Ltk = ltk;
            this.PairingFeat = null;
            this.CsrkOrTk = null;
            this.Irk = null;
            this.Oob = null;
        }

        /// <param name="csrkOrTk">Remote CSRK</param>
        public GapcBondCfmData(GapSecKey csrkOrTk)
        {
            this.data_type = DataType.csrkOrTk;
            this.CsrkOrTk = csrkOrTk;
            this.PairingFeat = null;
            this.Ltk = null;
            this.Irk = null;
            this.Oob = null;
        }

        /// <param name="irk">Remote IRK</param>
        public GapcBondCfmData(GapcIrk irk)
        {
            this.data_type = DataType.irk;
            this.Irk = irk;
            this.PairingFeat = null;
            this.Ltk = null;
            this.CsrkOrTk = null;
            this.Oob = null;
        }

        /// <param name="oob">Temporary Key Exchange for Legacy Pairing</param>
        public GapcBondCfmData(GapcOob oob)
        {
            this.data_type = DataType.oob;
            this.Oob = oob;
            this.PairingFeat = null;
            this.Ltk = null;
            this.CsrkOrTk = null;
            this.Irk = null;
        }

        /// <summary>
        /// Each attempt copies offset into a local p, so every kind is decoded from the same start
        /// and the caller's offset is never advanced. A failing decode is swallowed and leaves that
        /// property null, so after parsing the caller must check which properties are non-null.
        /// </summary>
        public GapcBondCfmData(byte[] data, ref int offset)
        {
            // PairingFeat
            try {
                // The local copy p absorbs GapcPairing's offset change and keeps the start
                // position for the next attempt.
                var p = offset;
                this.PairingFeat = new GapcPairing(data, ref p);
            }
            catch {
                // ignored
            }
            // Ltk
            try {
                var p = offset;
                this.Ltk = new GapcLtk(data, ref p);
            }
            catch {
                // ignored
            }
            // CsrkOrTk
            try {
                var p = offset;
                this.CsrkOrTk = new GapSecKey(data, ref p);
            }
            catch {
                // ignored
            }
            // Irk
            try {
                var p = offset;
                this.Irk = new GapcIrk(data, ref p);
            }
            catch {
                // ignored
            }
            // Oob
            try {
                var p = offset;
                this.Oob = new GapcOob(data, ref p);
            }
            catch {
                // ignored
            }
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            var tmp = new DataBlock();
            // Only the payload named by data_type is encoded. An instance built from a GapcLtk
            // yields exactly Ltk.Encode(), and any other property is ignored.
            switch (this.data_type) {
                case DataType.pairingFeat:
                    tmp = this.PairingFeat.Encode();
                    break;
                case DataType.ltk:
                    tmp = this.Ltk.Encode();
                    break;
                case DataType.csrkOrTk:
                    tmp = this.CsrkOrTk.Encode();
                    break;
                case DataType.irk:
                    tmp = this.Irk.Encode();
                    break;
                case DataType.oob:
                    tmp = this.Oob.Encode();
                    break;
            }
            data.Add(tmp);
            return data;
        }
    }
}
