/*
 * Configuration whose whole encoding is one byte, VsUuidCount, appended through the byte overload
 * of DataBlock.Add.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region Library definitions
   public class BleCommonCfgVsUuid : BleCfg
   {
      public byte VsUuidCount { get; set; }

      public override DataBlock Encode()
      {
         return new DataBlock() { VsUuidCount };
      }
   }
   #endregion
}
