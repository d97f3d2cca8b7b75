/*
 * Holds one of five bond-indication payloads: a GapcBondAuth, an error reason, an LTK, an IRK or a
 * CSRK. Each typed constructor records its kind in data_type and nulls the other key properties.
 * It also sets Reason to GAP_ERR_NO_ERROR unless Reason is the chosen value. The byte-parsing
 * constructor tries every kind from the same start offset and keeps each that decodes. Encode
 * writes only the kind named by data_type.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Pairing procedure completed information (when result is GAP_ERR_NO_ERROR).
    /// </summary>
    public class GapcBondData : IEncodable
    {
        public static int Alignment
        {
            // GapcBondInd rounds its offset up to this multiple of two before parsing, so the
            // payload starts on an even byte; after a one-byte Info at offset 0, parsing begins at
            // 2.
            get { return ((int)2); }
        }

        /// <summary>
        /// Bond status
        /// </summary>
        public GapcBondAuth Auth { get; private set; }
        /// <summary>
        /// reason
        /// </summary>
        public HostStackErrorCode Reason { get; private set; }
        /// <summary>
        /// LTK
        /// </summary>
        public GapcLtk Ltk { get; private set; }
        /// <summary>
        /// IRK
        /// </summary>
        public GapcIrk Irk { get; private set; }
        /// <summary>
        /// CSRK
        /// </summary>
        public GapSecKey Csrk { get; private set; }

        enum DataType {
            auth,
            reason,
            ltk,
            irk,
            csrk,
        }

        /// <summary>
        /// Only the typed constructors assign this, so after the parsing constructor it keeps its
        /// default, auth, the first member.
        /// </summary>
        private DataType data_type;

        /// <param name="auth">Bond status</param>
        public GapcBondData(GapcBondAuth auth)
        {
            this.data_type = DataType.auth;
            this.Auth = auth;
            this.Reason = HostStackErrorCode.GAP_ERR_NO_ERROR;
            this.Ltk = null;
            this.Irk = null;
            this.Csrk = null;
        }

        /// <param name="reason">reason</param>
        public GapcBondData(HostStackErrorCode reason)
        {
            this.data_type = DataType.reason;
            this.Reason = reason;
            this.Auth = null;
            this.Ltk = null;
            this.Irk = null;
            this.Csrk = null;
        }

        /// <param name="ltk">LTK</param>
        public GapcBondData(GapcLtk ltk)
        {
            this.data_type = DataType.ltk;
            this.Ltk = ltk;
            this.Auth = null;
            this.Reason = HostStackErrorCode.GAP_ERR_NO_ERROR;
            this.Irk = null;
            this.Csrk = null;
        }

        /// <param name="irk">IRK</param>
        public GapcBondData(GapcIrk irk)
        {
            this.data_type = DataType.irk;
            this.Irk = irk;
            this.Auth = null;
            this.Reason = HostStackErrorCode.GAP_ERR_NO_ERROR;
            this.Ltk = null;
            this.Csrk = null;
        }

        /// <param name="csrk">CSRK</param>
        public GapcBondData(GapSecKey csrk)
        {
            this.data_type = DataType.csrk;
            this.Csrk = csrk;
            this.Auth = null;
            this.Reason = HostStackErrorCode.GAP_ERR_NO_ERROR;
            this.Ltk = null;
            this.Irk = null;
        }

        /// <summary>
        /// No attempt advances the caller's offset: the struct-typed reads use a local copy p, and
        /// Reason is read at offset without an increment. Every attempt starts from the same byte,
        /// so when both decode, Reason is the first byte of the Auth data. An exception is
        /// swallowed and leaves that property null, or leaves Reason at the enum's zero value.
        /// </summary>
        public GapcBondData(byte[] data, ref int offset)
        {
            // Auth
            try {
                var p = offset;
                this.Auth = new GapcBondAuth(data, ref p);
            }
            catch {
                // ignored
            }
            // Reason
            try {
                this.Reason = (HostStackErrorCode)Utility.ReadUInt8(data, offset);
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
            // Irk
            try {
                var p = offset;
                this.Irk = new GapcIrk(data, ref p);
            }
            catch {
                // ignored
            }
            // Csrk
            try {
                var p = offset;
                this.Csrk = new GapSecKey(data, ref p);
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
            // A reason is written as one byte cast from HostStackErrorCode, and each other kind
            // uses its own Encode, so a csrk instance yields exactly Csrk.Encode().
            switch (this.data_type) {
                case DataType.auth:
                    tmp = this.Auth.Encode();
                    break;
                case DataType.reason:
                    tmp.Add((byte)(this.Reason));
                    break;
                case DataType.ltk:
                    tmp = this.Ltk.Encode();
                    break;
                case DataType.irk:
                    tmp = this.Irk.Encode();
                    break;
                case DataType.csrk:
                    tmp = this.Csrk.Encode();
                    break;
            }
            data.Add(tmp);
            return data;
        }
    }
}
