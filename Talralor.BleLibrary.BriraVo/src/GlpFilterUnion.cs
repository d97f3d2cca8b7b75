/*
 * Holds one of two filter forms, either a sequence-number filter or a facing-time range. A private
 * discriminator records which one is held, and Encode switches on it to choose the member to
 * serialise.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpFilterUnion : IEncodable
   {
      public static Int32 Alignment { get { return 4; } }

      /// <summary>
      /// Each constructor that takes a value sets disc to match the member it stores and sets the
      /// other member to null.
      /// </summary>
      private enum Disc { DiscSeqNum = 0, DiscFacingTime = 1 }
      private Disc disc;

      private GlpSeqNum seqNum;
      public GlpSeqNum SeqNum { get { return seqNum; } private set { seqNum = value; } }

      private GlpFacingTime time;
      public GlpFacingTime Time { get { return time; } private set { time = value; } }

      public GlpFilterUnion(GlpSeqNum seqNum)
      {
         disc = Disc.DiscSeqNum;
         SeqNum = seqNum;
         Time = null;
      }

      public GlpFilterUnion(GlpFacingTime time)
      {
         disc = Disc.DiscFacingTime;
         Time = time;
         SeqNum = null;
      }

      public GlpFilterUnion(Byte[] data, ref Int32 offset)
      {
         // Each alternative is parsed from its own copy of the starting offset, so both read the
         // same bytes as overlapping members. An alternative whose parse throws keeps its null
         // default.
         try
         {
            Int32 offsetTemp0 = offset;
            SeqNum = new GlpSeqNum(data, ref offsetTemp0);
         }
         catch { }
         try
         {
            Int32 offsetTemp1 = offset;
            Time = new GlpFacingTime(data, ref offsetTemp1);
         }
         catch { }
      }

      public DataBlock Encode()
      {
         DataBlock res = new DataBlock();
         DataBlock value = new DataBlock();
         switch (disc)
         {
            case Disc.DiscSeqNum:
               value = SeqNum.Encode();
               break;
            case Disc.DiscFacingTime:
               value = Time.Encode();
               break;
         }
         res.Add(value);
         for (Int32 i = value.Count; i < (SByte)(0); ++i) { res.Add((Byte)0); }
         return res;
      }
   }
}
