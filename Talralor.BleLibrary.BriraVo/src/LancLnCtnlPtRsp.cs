/*
 * Decodes a response by rounding the caller's offset up to a multiple of LanpLnCtnlPtRsp.Alignment
 * and passing the rest to the LanpLnCtnlPtRsp constructor, which advances the same offset.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancLnCtnlPtRsp {
        #region Properties

        public LanpLnCtnlPtRsp Rsp {
            get; private set;
        }

        #endregion


        #region Constructors

        public LancLnCtnlPtRsp(Byte[] data, ref int offset) {
            // Retutn value
            offset = ((offset + LanpLnCtnlPtRsp.Alignment - 1) / LanpLnCtnlPtRsp.Alignment) * LanpLnCtnlPtRsp.Alignment; // Align
            this.Rsp = new LanpLnCtnlPtRsp(data, ref offset);
        }

        #endregion

    }
}
