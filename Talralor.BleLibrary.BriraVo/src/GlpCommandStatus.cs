/*
 * Holds a request op code and a status byte, which can be read from a buffer or written with
 * Encode. Every field is a single byte, so neither direction inserts padding.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpCommandStatus : IEncodable
   {
      /// <summary>
      /// Every member is a byte, so this evaluates to 1. The trailing pad in Encode therefore never
      /// adds anything.
      /// </summary>
      public static Int32 Alignment { get { return Math.Max(Math.Max(1, 1), 1); } }

      private Byte opCodeReq;
      public Byte OpCodeReq { get { return opCodeReq; } private set { opCodeReq = value; } }

      private Byte status;
      public Byte Status { get { return status; } private set { status = value; } }

      public GlpCommandStatus(Byte opCodeReq, Byte status)
      {
         OpCodeReq = opCodeReq;
         Status = status;
      }

      public GlpCommandStatus(Byte[] data, ref Int32 offset)
      {
         OpCodeReq = Utility.ReadUInt8(data, offset++);
         Status = (Byte)Utility.ReadUInt8(data, offset++);
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(OpCodeReq);
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(Status);
         while (b.Count % Alignment != 0) { b.Add((Byte)0); }
         return b;
      }
   }
}
