/*
 * Holds a read command of two single bytes, operation and read code, and encodes them in that
 * order into a new DataBlock. Neither modulo-1 padding loop ever adds a byte.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancReadCmd : IEncodable {
        #region Properties

        public Byte Operation {
            get; private set;
        }

        public Byte ReadCode {
            get; private set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Values are stored unchanged; the read code is not checked against any set of codes.
        /// </summary>
        public LancReadCmd(Byte operation, Byte readCode) {
            // Set properties
            this.Operation = operation;
            this.ReadCode = readCode;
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
            b.Add(this.ReadCode);

            // Return
            return b;
        }

        #endregion

    }
}
