/*
 * Event arguments that carry one received BleEvent, set in the constructor and read-only
 * afterwards, with no null check.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region External classes
   using System;
   #endregion

   #region Library definitions
   public class BleEventReceivedEventArgs : EventArgs
   {
      public BleEvent Event { get; private set; }

      public BleEventReceivedEventArgs(BleEvent evt)
      {
         Event = evt;
      }
   }
   #endregion
}
