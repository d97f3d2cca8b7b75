/*
 * Builds a registration request whose only content is the MeasCtxEn byte. The alignment is 1, so
 * Encode adds no padding before it.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcRegisterReq : IEncodable
   {
      private Byte measCtxEn;
      public Byte MeasCtxEn { get { return measCtxEn; } private set { measCtxEn = value; } }

      public GlpcRegisterReq(Byte measCtxEn)
      {
         MeasCtxEn = measCtxEn;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(MeasCtxEn);
         return b;
      }
   }
}
