/*
 * Decodes a received-SDU indication: a status byte, a 16-bit Offset value at the next even
 * position, then a nested L2ccSdu read after aligning to L2ccSdu.Alignment. The shared offset ends
 * wherever the L2ccSdu constructor leaves it.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class L2ccLecbSduRecvInd {
        #region Properties

        public Byte Status {
            get; private set;
        }

        public UInt16 Offset {
            get; private set;
        }

        public L2ccSdu Sdu {
            get; private set;
        }

        #endregion


        #region Constructors

        public L2ccLecbSduRecvInd(Byte[] data, ref Int32 offset) {
            // Retutn value
            this.Status = Utility.ReadUInt8(data, offset++);

            offset = ((offset + 1) / 2) * 2; // Align
            this.Offset = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            // Rounds up to a multiple of L2ccSdu.Alignment with the same formula used for the
            // 2-byte case.
            offset = ((offset + L2ccSdu.Alignment - 1) / L2ccSdu.Alignment) * L2ccSdu.Alignment; // Align
            this.Sdu = new L2ccSdu(data, ref offset);
        }

        #endregion

    }

}
