/*
 * Holds an operation byte and a LanLnCtnlPtReq. Encode writes the byte, then zero padding up to a
 * multiple of LanLnCtnlPtReq.Alignment, then the nested request's encoding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancLnCtnlPtCfgReq : IEncodable {
        #region Properties

        public Byte Operation {
            get; private set;
        }

        public LanLnCtnlPtReq LnCtnlPt {
            get; private set;
        }

        #endregion

        #region Constructors

        public LancLnCtnlPtCfgReq(Byte operation, LanLnCtnlPtReq lnCtnlPt) {
            // Set properties
            this.Operation = operation;
            this.LnCtnlPt = lnCtnlPt;
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(this.Operation);
            while (b.Count % LanLnCtnlPtReq.Alignment != 0) b.Add((byte)0);
            // Nothing is appended after the nested encoding, so the block ends wherever
            // LanLnCtnlPtReq.Encode ends.
            b.Add(this.LnCtnlPt.Encode());

            // Return
            return b;

        }

        #endregion

    }
}
