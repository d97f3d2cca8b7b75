/*
 * Holds an operation code, an address-source byte and a 16-bit state, read and written in that
 * order. The two single bytes come first, so the state only needs padding when the record starts
 * at an odd offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;
    using System.Linq;

    public class GapmAirOperation : IEncodable
    {
        /// <summary>
        /// Max of 1 and 2 gives 2, the size of the widest field.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return Math.Max(1, 2);
            }
        }

        public GapmOperationFlags Code { get; private set; }

        public GapmOwnAddrSrc AddrSrc { get; private set; }

        public ushort State { get; private set; }

        public GapmAirOperation(GapmOperationFlags code, GapmOwnAddrSrc addrSrc, ushort state)
        {
            this.Code = code;
            this.AddrSrc = addrSrc;
            this.State = state;
        }

        public GapmAirOperation(byte[] data, ref int offset)
        {
            this.Code = (GapmOperationFlags)Utility.ReadUInt8(data, offset++);
            this.AddrSrc = (GapmOwnAddrSrc)Utility.ReadUInt8(data, offset++);

            // Starting at offset 3, the two bytes leave offset 5, which rounds up to 6 before the
            // state is read.
            offset = ((offset + 1) / 2) * 2;
            this.State = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
        
        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();

            res.Add((byte)this.Code);
            res.Add((byte)this.AddrSrc);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.State);

            // The encoded record is 4 bytes here, which is already a multiple of 2, so no trailing
            // byte is added.
            while (res.Count % Alignment != 0)
            {
                res.Add((byte)0);
            }

            return res;
        }
    }
}
