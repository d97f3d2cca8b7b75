using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// This class represents a Read command.
    /// </summary>
    internal sealed class GattReadOperation : ConnectionTask
    {
        /// <summary>
        /// Instantiates a new remote command object.
        /// </summary>
        /// <param name="central">The central owning this remote command.</param>
        /// <param name="connection">The remote connection to use in the execution of this remote command.</param>
        /// <param name="handle">The handle to the attribute to read from.</param>
        internal GattReadOperation(Central central, Peripheral connection, ushort handle)
            : base(central, connection)
        {
            ReadHandle = handle;
            // ReadData stays null until a read succeeds. A later Run does not clear it, so after a
            // failed run it still holds the last successful value.
            ReadData = null;
        }

        /// <summary>
        /// Gets handle to the attribute to read from.
        /// </summary>
        public ushort ReadHandle
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets raw data that was read from the attribute.
        /// </summary>
        public byte[] ReadData
        {
            get;
            private set;
        }

        private AttErrorCode? Error { get; set; }

        /// <inheritdoc />
        public override BleResult Run(IAdapter adapter, out Exception error, int bondingTimeout, CancellationToken cancellationToken = new CancellationToken())
        {
            error = null;
            // Error is reset on every run so it reflects only the peer error from this run.
            Error = null;

            try
            {
                // Check for disconnection
                if (Connection.IsDisconnected)
                {
                    return BleResult.NotConnected;
                }

                // Read the specified attribute
                ReadData = Connection.Gattc.ReadAttribute(ReadHandle, cancellationToken);
                return BleResult.Success;
            }
            catch (Talralor.Bluetooth.Adapter.AttErrorException e)
            {
                // An error was provided by the peer
                Error = e.Error;
                // An ATT error from the peer maps to its own BleResult, not UnexpectedError. The
                // error out parameter stays null in this case.
                return BleTypeMapper.ToBleResult(e.Error);
            }
            catch (Talralor.Bluetooth.Adapter.ConnectionLostException)
            {
                // A lost link is caught before the general catch so it is reported as
                // Disconnected.
                return BleResult.Disconnected;
            }
            catch (Exception e)
            {
                // Something unexpected happened, return unexpected error
                error = e;
                return BleResult.UnexpectedError;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The attribute handle is padded to four hex digits, so handle 42 prints as "0x002A".
            return string.Format("GATT Read (Connection:0x{0:X2} Handle:0x{1:X4})", Connection.Handle, ReadHandle);
        }
    }
}
