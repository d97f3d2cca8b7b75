namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region External classes
   using System;
   using System.Text;
   #endregion

   #region Library definitions
   /// <summary>
   /// Super-Class for all BLE events
   /// </summary>
   public class BleEvent
   {
      /// <summary>
      /// Identifies the message containers and defines the content of the message container
      /// </summary>
      public BleEventId EventId { get; private set; }

      public BleEvent(BleEventId eventId)
      {
         this.EventId = eventId;
      }

      /// <summary>
      /// Returns more Event-specific information that should be printed when object is accesed through <see cref="ToString"/>.
      /// If an event requires more information, for example when there is an event with fails due to a specific error ("GAPEVT_TIMEOUT" "Out of memory" "Media access denied"), this should be the method for the implementation.
      /// </summary>
      /// <returns>Information to be printed to the terminator. Events with no additional relevant Event-specific information print null.</returns>
      protected virtual string GetEventInfo()
      {
         return null;
      }

      /// <summary>
      /// for example "BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP (Disc Success)"
      /// </summary>
      /// <returns>Event ID and additional info, if any as a formatted string</returns>
      public override string ToString()
      {
         // GetEventInfo is called once and its result is trimmed before it is placed in
         // parentheses.
         string EventInfo = this.GetEventInfo();
         StringBuilder s = new StringBuilder();
         if (EventInfo != null)
         {
            // For example "SOME_EVENT (info)"; with null info only the event ID is printed.
            s.AppendFormat("{0} ({1})", this.EventId, EventInfo.Trim());
         }
         else
         {
            s.AppendFormat("{0}", this.EventId);
         }
         return s.ToString();
      }
   }
   #endregion
}
