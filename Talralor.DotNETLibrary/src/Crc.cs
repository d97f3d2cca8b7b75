/*
 * Names CRC variants, grouped by checksum width: 8, 16 and 32 bits.
 */
namespace Talralor.DotNETLibrary
{
   public enum Crc8
   {
      DallasMaxim = 0
   }

   public enum Crc16
   {
      Kermit  = 0,
      XModem  = 1
   }

   public enum Crc32
   {
      Koopman = 0
   }
}
