using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// This class represents a Write Indication command.
    /// </summary>
    internal sealed class ChangeIndicationOperation : GattWriteOperation
    {
        /// <summary>
        /// Instantiates a new remote command object.
        /// </summary>
        /// <param name="central">The central owning this remote command.</param>
        /// <param name="connection">The remote connection to use in the execution of this remote command.</param>
        /// <param name="handle">The handle to the attribute to write to.</param>
        /// <param name="data">The raw data to write to the attribute.</param>
        internal ChangeIndicationOperation(Central central, Peripheral connection, ushort handle, byte[] data)
            : base(central, connection, handle, data, WriteType.WriteRequest)
        {
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // This operation is always a Write Request, so the peer must acknowledge it. A peer
            // ATT error comes back as a result code through the base Run. Here the handle prints
            // in decimal.
            return string.Format("Change Indication (Connection:0x{0:X2} Handle:{1} Data:{2})", Connection.Handle, WriteHandle, TextConverter.GetText(WriteData));
        }
    }
}
