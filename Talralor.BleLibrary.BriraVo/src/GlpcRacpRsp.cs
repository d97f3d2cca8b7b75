/*
 * Decodes a reply holding a GlpRacpRsp, aligned to that type's alignment, followed directly by a
 * status byte. The status byte is read wherever the inner response left offset.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcRacpRsp
   {
      private GlpRacpRsp racpRsp;
      public GlpRacpRsp RacpRsp { get { return racpRsp; } private set { racpRsp = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GlpcRacpRsp(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + GlpRacpRsp.Alignment - 1) / GlpRacpRsp.Alignment * GlpRacpRsp.Alignment);
         RacpRsp = new GlpRacpRsp(data, ref offset);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
