/*
 * Abstract base for configuration objects that encode themselves into a DataBlock.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region Library definitions
   public abstract class BleCfg : IEncodable
   {
      public abstract DataBlock Encode();
   }
   #endregion
}
