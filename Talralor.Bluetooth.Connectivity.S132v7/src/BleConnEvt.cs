namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region External classes
   using Talralor.DotNETLibrary.Utility;
   #endregion

   #region Library definitions
   /// <summary>
   /// Super-Class for all events directly related to a connection handle
   /// </summary>
   public class BleConnEvt : BleEvent
   {
      public ushort ConnectionHandle { get; private set; }

      /// <summary>
      /// Reads the 2-byte little-endian connection handle at offset and advances offset past it, so
      /// subclasses can continue parsing from the updated position.
      /// </summary>
      public BleConnEvt(BleEventId eventId, byte[] data, ref int offset)
         : base(eventId)
      {
         this.ConnectionHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
         offset += 2;
      }
   }
   #endregion
}
