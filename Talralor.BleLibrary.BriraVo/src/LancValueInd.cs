/*
 * Decodes a value indication: an AttCode byte at the caller's offset, then a LancValueTag read
 * after aligning the offset to LancValueTag.Alignment. The offset is advanced past both.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancValueInd {
        #region Properties

        public Byte AttCode {
            get; private set;
        }

        public LancValueTag Value {
            get; private set;
        }

        #endregion


        #region Constructors

        public LancValueInd(Byte[] data, ref int offset) {
            // Retutn value
            this.AttCode = Utility.ReadUInt8(data, offset++);

            offset = ((offset + LancValueTag.Alignment - 1) / LancValueTag.Alignment) * LancValueTag.Alignment; // Align
            this.Value = new LancValueTag(data, ref offset);
        }

        #endregion

    }

}
