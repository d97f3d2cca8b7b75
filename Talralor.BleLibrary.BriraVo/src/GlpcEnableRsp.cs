/*
 * Decodes an enable reply: a status byte, then GlsContent read from the next multiple of its
 * alignment. Any padding bytes between them are skipped, and offset ends past the content.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcEnableRsp
   {
      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      private GlsContent gls;
      public GlsContent Gls { get { return gls; } private set { gls = value; } }

      public GlpcEnableRsp(Byte[] data, ref Int32 offset)
      {
         Status = (Byte)Utility.ReadUInt8(data, offset++);
         offset = ((offset + GlsContent.Alignment - 1) / GlsContent.Alignment * GlsContent.Alignment);
         Gls = new GlsContent(data, ref offset);
      }
   }
}
