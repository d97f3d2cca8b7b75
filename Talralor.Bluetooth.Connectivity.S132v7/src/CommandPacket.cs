/*
 * Command packet whose list contents are the command parameters; SendFrame prefixes them and hands
 * the result to the transport as a single data frame.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    using System;
    using Talralor.Bluetooth.Connectivity.Transport;
    using SD132v7 = Talralor.Bluetooth.Connectivity.S132v7;

   #region Library definitions
   /// <summary>
   /// A 'CommandPacket' is a 'DataBlock' with a 'BleCommandId' property
   /// </summary>
   internal class CommandPacket : DataBlock
   {
      public BleCommandId CommandId { get; private set; }

      public CommandPacket(BleCommandId commandId)
         : base()
      {
         this.CommandId = commandId;
      }

      public void SendFrame(ITransport transport)
      {
         // For example, a 3-byte parameter list yields a 5-byte frame: 00, then the command id
         // cast to a byte, then the three parameter bytes.
         byte[] payload = this.ToArray();
         byte[] totalPayload = new byte[payload.Length + 2];

         totalPayload[0] = (byte) 0;

         // Command part
         totalPayload[1] = (byte) this.CommandId;

         Array.Copy(payload, 0, totalPayload, 2, payload.Length);

         transport.TransmitFrame(new Frame(FrameType.Data, totalPayload));
      }
   }
   #endregion
}
