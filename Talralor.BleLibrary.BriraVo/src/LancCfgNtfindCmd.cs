/*
 * Holds a configuration command of two single-byte fields and one 16-bit value and encodes them in
 * that order into a new DataBlock. Zero bytes are added as needed so that the 16-bit value starts
 * at an even count.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancCfgNtfindCmd : IEncodable {
        #region Properties

        public Byte Operation {
            get; private set;
        }

        public Byte DescCode {
            get; private set;
        }

        public UInt16 NtfindCfg {
            get; private set;
        }

        #endregion


        #region Constructors

        public LancCfgNtfindCmd(Byte operation, Byte descCode, UInt16 ntfindCfg) {
            // Set properties
            this.Operation = operation;
            this.DescCode = descCode;
            this.NtfindCfg = ntfindCfg;
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(this.Operation);

            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(this.DescCode);

            while (b.Count % 2 != 0) b.Add((byte)0);
            // The byte fields use a modulo-1 loop that never adds padding, so only this 16-bit
            // field can be preceded by a zero byte.
            b.Add(this.NtfindCfg);

            // Return
            return b;
        }

        #endregion

    }
}
