using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// This class represents a Write command.
    /// </summary>
    internal class GattWriteOperation : ConnectionTask
    {
        /// <summary>
        /// Instantiates a new remote command object.
        /// </summary>
        /// <param name="central">The central owning this remote command.</param>
        /// <param name="connection">The remote connection to use in the execution of this remote command.</param>
        /// <param name="handle">The handle to the attribute to write to.</param>
        /// <param name="data">The raw data to write to the attribute.</param>
        /// <param name="type">The type of write that must be preformed.</param>
        internal GattWriteOperation(Central central, Peripheral connection, ushort handle, byte[] data, WriteType type)
            : base(central, connection)
        {
            WriteHandle = handle;
            // The array reference is kept, not copied. Whatever the array holds when Run executes
            // is what gets written.
            WriteData = data;
            WriteType = type;
        }

        /// <summary>
        /// Gets handle to the attribute to write to.
        /// </summary>
        public ushort WriteHandle
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets raw data to write to the attribute.
        /// </summary>
        public byte[] WriteData
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of write to use.
        /// </summary>
        public WriteType WriteType
        {
            get;
        }

        private AttErrorCode? Error { get; set; }

        /// <inheritdoc />
        public override BleResult Run(IAdapter adapter, out Exception error, int bondingTimeout, CancellationToken cancellationToken = new CancellationToken())
        {
            error = null;
            // Error is cleared on each run so it holds only the peer error from the latest
            // attempt.
            Error = null;

            try
            {
                // Check for disconnection
                if (Connection.IsDisconnected)
                {
                    return BleResult.NotConnected;
                }

                // Write the specified attribute
                Connection.Gattc.WriteAttribute(WriteHandle, WriteData, WriteType, cancellationToken);

                // Success means WriteAttribute returned without throwing. What is confirmed
                // depends on WriteType.
                return BleResult.Success;
            }
            catch (Talralor.Bluetooth.Adapter.AttErrorException e)
            {
                // An error was provided by the peer
                Error = e.Error;
                // A peer ATT error becomes its own result code rather than UnexpectedError, and
                // the error out parameter stays null.
                return BleTypeMapper.ToBleResult(e.Error);
            }
            catch (Talralor.Bluetooth.Adapter.ConnectionLostException)
            {
                return BleResult.Disconnected;
            }
            catch (Exception e)
            {
                // Something unexpected happened, return unexpected error
                error = e;
                return BleResult.UnexpectedError;
            }
        }

        /// <summary>
        /// This gives the log text for each write type. Any other value throws
        /// ArgumentOutOfRangeException, and that escapes from the public ToString.
        /// </summary>
        private static string ToString(WriteType type)
        {
            switch (type)
            {
                case WriteType.WriteCommand:
                    return "Write Command";
                case WriteType.WriteRequest:
                    return "Write Request";
                case WriteType.QueuedWrite:
                    return "Queued Write";
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example, a Write Request to handle 16 on connection 1 starts "GATT Write Request
            // (Connection:0x01 Handle:0x0010".
            return string.Format("GATT {0} (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3})", ToString(WriteType), Connection.Handle, WriteHandle, TextConverter.GetText(WriteData));
        }
    }
}
