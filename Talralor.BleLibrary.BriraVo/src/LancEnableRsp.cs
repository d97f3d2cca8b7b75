/*
 * Decodes an enable response: a status byte at the caller's offset, then a LancLnsContent read
 * after rounding the offset up to a multiple of LancLnsContent.Alignment. The offset is advanced
 * through both.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancEnableRsp {
        #region Properties

        public Byte Status {
            get; private set;
        }

        public LancLnsContent Lns {
            get; private set;
        }

        #endregion


        #region Constructors

        public LancEnableRsp(Byte[] data, ref int offset) {
            // Retutn value
            this.Status = Utility.ReadUInt8(data, offset++);

            offset = ((offset + LancLnsContent.Alignment - 1) / LancLnsContent.Alignment) * LancLnsContent.Alignment; // Align
            this.Lns = new LancLnsContent(data, ref offset);
        }

        #endregion

    }
}
