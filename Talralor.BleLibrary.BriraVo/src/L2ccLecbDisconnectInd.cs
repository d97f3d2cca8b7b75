/*
 * Decodes a disconnect indication: three 16-bit fields, each read at an even offset, then a single
 * reason byte. The offset is passed by reference and ends just past the reason byte.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbDisconnectInd {
        #region Properties

        public UInt16 LePsm {
            get; private set;
        }

        public UInt16 LocalCid {
            get; private set;
        }

        public UInt16 PeerCid {
            get; private set;
        }

        public Byte Reason {
            get; private set;
        }

        #endregion


        #region Constructors

        public L2ccLecbDisconnectInd(Byte[] data, ref Int32 offset) {
            offset = ((offset + 1) / 2) * 2; // Align
            this.LePsm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset + 1) / 2) * 2; // Align
            this.LocalCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset + 1) / 2) * 2; // Align
            this.PeerCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // The reason byte needs no alignment. From offset 0 the three 16-bit fields fill bytes
            // 0 to 5, the reason sits at 6 and the offset ends at 7.
            this.Reason = Utility.ReadUInt8(data, offset++);
        }

        #endregion

    }

}
