/*
 * Abstract configuration base that keeps a tag byte from its constructor; subclasses write Encode.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region Library definitions
   public abstract class BleConnCfg : BleCfg
   {
      public byte ConnCfgTag { get; set; }

      protected BleConnCfg(byte connCfgTag)
      {
         ConnCfgTag = connCfgTag;
      }
   }
   #endregion
}
