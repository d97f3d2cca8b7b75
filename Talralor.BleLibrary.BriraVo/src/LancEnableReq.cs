/*
 * Builds an enable request from a connection-type byte and a LancLnsContent. Encode writes the
 * byte first, then zero padding up to a multiple of LancLnsContent.Alignment, then the content's
 * own encoding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancEnableReq : IEncodable {
        #region Properties

        public Byte ConType {
            get; private set;
        }

        public LancLnsContent Lans {
            get; private set;
        }

        #endregion


        #region Constructors

        public LancEnableReq(Byte conType, LancLnsContent lans) {
            // Set properties
            this.ConType = conType;
            this.Lans = lans;
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(this.ConType);

            while (b.Count % LancLnsContent.Alignment != 0) b.Add((byte)0);
            // If LancLnsContent.Alignment is 2, one zero byte separates the type byte from the
            // content; if it is 1, there is none.
            b.Add(this.Lans.Encode());

            // Return
            return b;
        }

        #endregion

    }

}
