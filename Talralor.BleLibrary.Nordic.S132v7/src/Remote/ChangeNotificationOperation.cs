using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// This class represents a Write Notification command.
    /// </summary>
    internal sealed class ChangeNotificationOperation : GattWriteOperation
    {
        /// <summary>
        /// Instantiates a new remote command object.
        /// </summary>
        /// <param name="central">The central owning this remote command.</param>
        /// <param name="connection">The remote connection to use in the execution of this remote command.</param>
        /// <param name="handle">The handle to the attribute to write to.</param>
        /// <param name="data">The raw data to write to the attribute.</param>
        internal ChangeNotificationOperation(Central central, Peripheral connection, ushort handle, byte[] data)
            : base(central, connection, handle, data, WriteType.WriteRequest)
        {
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // This operation is always sent as a Write Request, which the peer acknowledges. An
            // ATT error from the peer becomes a result code in the base Run. Here the handle is
            // printed in decimal, not hex.
            return string.Format("Change Notification (Connection:0x{0:X2} Handle:{1} Data:{2})", Connection.Handle, WriteHandle, TextConverter.GetText(WriteData));
        }
    }
}
