/*
 * Holds the security exchange parameters as seven one-byte values and converts them to and from a
 * packed seven-byte layout. The values are I/O capability, OOB, authentication, key size, two key
 * distribution fields and the security requirement.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Security Exchange Parameters
    /// </summary>
    public class GapcPairing : IEncodable
    {
        /// <summary>
        /// Every field is one byte, so the structure needs no padding.
        /// </summary>
        public static int Alignment => Math.Max(1, 1);
        public GapIoCap Iocap { get; private set; }
        public GapOob Oob { get; private set; }
        public GapAuth Auth { get; private set; }
        public byte KeySize { get; private set; }
        public GapKdist IkeyDist { get; private set; }
        public GapKdist RkeyDist { get; private set; }
        public GapSecReq SecReq { get; private set; }


        public GapcPairing(GapIoCap iocap, GapOob oob, GapAuth auth, byte keySize, GapKdist ikeyDist, GapKdist rkeyDist, GapSecReq secReq)
        {
            Iocap = iocap;
 Oob = oob;
 Auth = auth;
 KeySize = keySize;
 IkeyDist = ikeyDist;
 RkeyDist = rkeyDist;
 SecReq = secReq;
        }


        /// <summary>
        /// Reads seven consecutive bytes with no alignment step, leaving the offset seven past
        /// where it started.
        /// </summary>
        public GapcPairing(byte[] data, ref int offset)
        {
             Iocap = (GapIoCap)Utility.ReadUInt8( data, offset++);
 Oob = (GapOob)Utility.ReadUInt8( data, offset++);
 Auth = (GapAuth)Utility.ReadUInt8( data, offset++);
 KeySize = Utility.ReadUInt8( data, offset++);
 IkeyDist = (GapKdist)Utility.ReadUInt8( data, offset++);
 RkeyDist = (GapKdist)Utility.ReadUInt8( data, offset++);
 SecReq = (GapSecReq)Utility.ReadUInt8( data, offset++);
        }


        /// <summary>
        /// Writes the fields in the same order the byte constructor reads them, with enum values
        /// narrowed to their low byte.
        /// </summary>
        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte)(int)Iocap);
            b.Add((byte)(int)Oob);
            b.Add((byte)(int)Auth);
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(KeySize);
            b.Add((byte)(int)IkeyDist);
            b.Add((byte)(int)RkeyDist);
            b.Add((byte)(int)SecReq);
            while (b.Count % Alignment != 0) b.Add((byte)0);
            return b;
        }
    }
}
