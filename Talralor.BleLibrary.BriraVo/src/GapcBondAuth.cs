/*
 * Carries a bond authentication result as two one-byte fields, the GapAuth value and an
 * LTK-present flag, which the parsing constructor reads in order and Encode writes in the same
 * order.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Peer device pairing procedure result; contains LTK.
    /// </summary>
    public class GapcBondAuth : IEncodable
    {
        public GapAuth Info { get; private set; }
        public byte LtkPresent { get; private set; }

        public GapcBondAuth(GapAuth info, byte ltkPresent)
        {
            this.Info = info;
            this.LtkPresent = ltkPresent;
        }

        public GapcBondAuth(byte[] data, ref int offset)
        {
            this.Info = (GapAuth)Utility.ReadUInt8(data, offset++);
            this.LtkPresent = Utility.ReadUInt8(data, offset++);
        }

        public static int Alignment
        {
            // Both members are single bytes, so the alignment is 1 and Encode's padding loops
            // never add a byte; the encoded form is just the two field bytes.
            get { return Math.Max(1, 1); }
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            data.Add((byte)(this.Info));
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.LtkPresent);
            while (data.Count % Alignment != 0) {
                data.Add((byte)0);
            }
            return data;
        }
    }
}
