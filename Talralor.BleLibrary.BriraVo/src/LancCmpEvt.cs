/*
 * Holds an operation byte and a status byte and encodes them, in that order, into a new DataBlock.
 * No padding goes between them, since any count is a multiple of 1.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancCmpEvt : IEncodable {
        #region Properties

        public Byte Operation {
            get; private set;
        }

        public Byte Status {
            get; private set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Both values are stored unchanged; no status value is checked or interpreted here.
        /// </summary>
        public LancCmpEvt(Byte operation, Byte status) {
            // Set properties
            this.Operation = operation;
            this.Status = status;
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
            b.Add(this.Status);

            // Return
            return b;
        }

        #endregion

    }
}
