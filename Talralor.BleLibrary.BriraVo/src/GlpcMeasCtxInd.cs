/*
 * Decodes an indication that pairs a 16-bit sequence number with a GlpMeasCtx. The number is read
 * at the next even offset. Offset is then rounded up to the context's alignment before GlpMeasCtx
 * parses the rest.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcMeasCtxInd
   {
      private UInt16 seqNum;
      public UInt16 SeqNum { get { return seqNum; } private set { seqNum = value; } }

      private GlpMeasCtx ctx;
      public GlpMeasCtx Ctx { get { return ctx; } private set { ctx = value; } }

      public GlpcMeasCtxInd(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         SeqNum = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         offset = ((offset + GlpMeasCtx.Alignment - 1) / GlpMeasCtx.Alignment * GlpMeasCtx.Alignment);
         Ctx = new GlpMeasCtx(data, ref offset);
      }
   }
}
