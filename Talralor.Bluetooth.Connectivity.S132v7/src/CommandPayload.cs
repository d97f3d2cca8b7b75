/*
 * Pairs a command id with its own copy of a slice of a buffer. Later changes to the source do not
 * affect Payload, and a slice outside the buffer throws.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    using System;
    using Talralor.Bluetooth.Connectivity.Transport;
    using SD132v7 = Talralor.Bluetooth.Connectivity.S132v7;

   #region Library definitions
   internal class CommandPayload
   {
      public BleCommandId CommandId { get; private set; }

      public byte[] Payload { get; private set; }

      public CommandPayload(BleCommandId commandId, byte[] data, int index, int length)
      {
         this.CommandId = commandId;
         this.Payload = new byte[length];
         Array.Copy(data, index, this.Payload, 0, length);
      }
    }
    #endregion
}
