/*
 * Decodes a registration reply made of one status byte and advances the caller's offset by one.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpcRegisterRsp
   {
      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GlpcRegisterRsp(Byte[] data, ref Int32 offset)
      {
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }
   }
}
