/*
 * Holds two security keys, a confirm value and a random value, and converts them to and from
 * bytes. Each key starts on the key type's alignment boundary, in the same order in both
 * directions.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// OOB structure
    /// </summary>
    public class GapcOob : IEncodable
    {
        /// <summary>
        /// Both fields share one type, so this reduces to that type's alignment.
        /// </summary>
        public static int Alignment => Math.Max(Math.Max(1, GapSecKey.Alignment), GapSecKey.Alignment);
        public GapSecKey Conf { get; private set; }
        public GapSecKey Rand { get; private set; }


        public GapcOob(GapSecKey conf, GapSecKey rand)
        {
            Conf = conf;
 Rand = rand;
        }

        
        public GapcOob(byte[] data, ref int offset)
        {
            // Rounds the offset up to the key alignment before each key, using the same (offset +
            // a - 1) / a * a step as Encode's padding loops.
            offset = (offset + GapSecKey.Alignment - 1) / GapSecKey.Alignment * GapSecKey.Alignment;
            Conf = new GapSecKey(data, ref offset);
            offset = (offset + GapSecKey.Alignment - 1) / GapSecKey.Alignment * GapSecKey.Alignment;
            Rand = new GapSecKey(data, ref offset);
        }
        

        public DataBlock Encode()
        {
            var b = new DataBlock();
            while (b.Count % GapSecKey.Alignment != 0) b.Add((byte)0);
            b.Add(Conf.Encode());
            while (b.Count % GapSecKey.Alignment != 0) b.Add((byte)0);
            b.Add(Rand.Encode());
            while (b.Count % Alignment != 0) b.Add((byte)0);
            return b;
        }
    }
}
