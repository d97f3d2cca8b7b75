/*
 * Holds a pair of PrfDateTime values, a minimum and a maximum. It moves them between objects and
 * bytes by handing each one to PrfDateTime's own decoder and encoder.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GlpFacingTime : IEncodable
   {
      /// <summary>
      /// Evaluates to the larger of 1 and PrfDateTime.Alignment, because the struct's only members
      /// are the two PrfDateTime values.
      /// </summary>
      public static Int32 Alignment { get { return Math.Max(Math.Max(1, PrfDateTime.Alignment), PrfDateTime.Alignment); } }

      private PrfDateTime facetimeMin;
      public PrfDateTime FacetimeMin { get { return facetimeMin; } private set { facetimeMin = value; } }

      private PrfDateTime facetimeMax;
      public PrfDateTime FacetimeMax { get { return facetimeMax; } private set { facetimeMax = value; } }

      public GlpFacingTime(PrfDateTime facetimeMin, PrfDateTime facetimeMax)
      {
         FacetimeMin = facetimeMin;
         FacetimeMax = facetimeMax;
      }

      public GlpFacingTime(Byte[] data, ref Int32 offset)
      {
         // Both bounds are aligned to PrfDateTime.Alignment before they are read, matching the
         // padding Encode inserts. This way each bound is read from the position Encode wrote it
         // to.
         offset = ((offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment);
         FacetimeMin = new PrfDateTime(data, ref offset);
         offset = ((offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment);
         FacetimeMax = new PrfDateTime(data, ref offset);
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % PrfDateTime.Alignment != 0) { b.Add((Byte)0); }
         b.Add(FacetimeMin.Encode());
         while (b.Count % PrfDateTime.Alignment != 0) { b.Add((Byte)0); }
         b.Add(FacetimeMax.Encode());
         while (b.Count % Alignment != 0) { b.Add((Byte)0); }
         return b;
      }
   }
}
