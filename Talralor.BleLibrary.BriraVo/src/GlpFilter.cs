/*
 * Represents a filter made of an operator byte, a filter type byte and a GlpFilterUnion value. It
 * is decoded from bytes and encoded to bytes in that order.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpFilter : IEncodable
   {
      /// <summary>
      /// GlpFilterUnion.Alignment is 4, so this evaluates to 4. Encode therefore pads a filter to a
      /// multiple of four.
      /// </summary>
      public static Int32 Alignment { get { return Math.Max(Math.Max(Math.Max(1, 1), 1), GlpFilterUnion.Alignment); } }

      private Byte funcOperator;
      public Byte FuncOperator { get { return funcOperator; } private set { funcOperator = value; } }

      private Byte filterType;
      public Byte FilterType { get { return filterType; } private set { filterType = value; } }

      private GlpFilterUnion val;
      public GlpFilterUnion Val { get { return val; } private set { val = value; } }

      public GlpFilter(Byte funcOperator, Byte filterType, GlpFilterUnion val)
      {
         FuncOperator = funcOperator;
         FilterType = filterType;
         Val = val;
      }

      public GlpFilter(Byte[] data, ref Int32 offset)
      {
         FuncOperator = Utility.ReadUInt8(data, offset++);
         FilterType = Utility.ReadUInt8(data, offset++);
         // Starting from offset 0, the two leading bytes leave offset at 2. Rounding up to the
         // union's alignment of 4 moves it to 4, skipping the two zero bytes that Encode inserts
         // at that point.
         offset = ((offset + GlpFilterUnion.Alignment - 1) / GlpFilterUnion.Alignment * GlpFilterUnion.Alignment);
         Val = new GlpFilterUnion(data, ref offset);
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(FuncOperator);
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(FilterType);
         while (b.Count % GlpFilterUnion.Alignment != 0) { b.Add((Byte)0); }
         b.Add(Val.Encode());
         while (b.Count % Alignment != 0) { b.Add((Byte)0); }
         return b;
      }
   }
}
