/*
 * Decodes a measurement indication: a 16-bit sequence number at the next even offset, then a
 * GlpMeas read from the next multiple of GlpMeas.Alignment. Offset is left past the measurement.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcMeasInd
   {
      private UInt16 seqNum;
      public UInt16 SeqNum { get { return seqNum; } private set { seqNum = value; } }

      private GlpMeas measVal;
      public GlpMeas MeasVal { get { return measVal; } private set { measVal = value; } }

      public GlpcMeasInd(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         SeqNum = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         offset = ((offset + GlpMeas.Alignment - 1) / GlpMeas.Alignment * GlpMeas.Alignment);
         MeasVal = new GlpMeas(data, ref offset);
      }
   }
}
