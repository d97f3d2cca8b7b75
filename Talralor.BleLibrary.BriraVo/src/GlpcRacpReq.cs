/*
 * Wraps a GlpRacpReq for sending. Encode starts from an empty block, whose count of 0 already
 * meets any alignment, so the output is exactly the inner request's encoding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcRacpReq : IEncodable
   {
      private GlpRacpReq racpReq;
      public GlpRacpReq RacpReq { get { return racpReq; } private set { racpReq = value; } }

      public GlpcRacpReq(GlpRacpReq racpReq)
      {
         RacpReq = racpReq;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % GlpRacpReq.Alignment != 0) { b.Add((Byte)0); }
         b.Add(RacpReq.Encode());
         return b;
      }
   }
}
