/*
 * Builds an enable request: a connection type byte followed by GlsContent. After the byte, padding
 * is added up to GlsContent.Alignment, so the content starts at the first multiple of that
 * alignment.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcEnableReq : IEncodable
   {
      private Byte conType;
      public Byte ConType { get { return conType; } private set { conType = value; } }

      private GlsContent gls;
      public GlsContent Gls { get { return gls; } private set { gls = value; } }

      public GlpcEnableReq(Byte conType, GlsContent gls)
      {
         ConType = conType;
         Gls = gls;
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(ConType);
         while (b.Count % GlsContent.Alignment != 0) { b.Add((Byte)0); }
         b.Add(Gls.Encode());
         return b;
      }
   }
}
