using System;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v5.Local;

namespace Talralor.BleLibrary.Nordic.S132v5.Remote
{
    /// <summary>
    /// An operation for reading the signal strength of a connection
    /// </summary>
    internal sealed class ReadRssiOperation : RemoteOperation
    {
        /// <summary>
        /// The signal strength of the connection, measured in dBm (decibel-milliwatts).
        /// </summary>
        public sbyte Rssi { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadRssiOperation"/> class.
        /// </summary>
        /// <param name="central">The central device owning the underlying connection</param>
        /// <param name="connection">The context of the connection to read the RSSI value from</param>
        internal ReadRssiOperation(Central central, OperationContext connection) :
            base(central, connection)
        {
        }

        /// <summary>
        /// Reads the signal strength (received signal strength indication, RSSI, in dBm) of the connection.
        /// </summary>
        /// <param name="adapter">The Bluetooth adapter used to execute the connection operations</param>
        /// <param name="error">An exception describing the error of an unsuccessful operation</param>
        /// <param name="timeout">The timeout of the operation, in milliseconds</param>
        /// <param name="cancellationToken">An optional cancellation token that can be used to abort the operation before its completion</param>
        /// <returns>The result of the operation</returns>
        public override BleResult Run(IAdapter adapter, out Exception error,
                                      int timeout,
                                      CancellationToken cancellationToken = default(CancellationToken))
        {
            // error stays null for every result except UnknownError, which carries the exception.
            error = null;

            try
            {
                // A link that is already closed is reported as Cancelled without attempting the
                // read.
                if (this._connection.IsDisconnected)
                {
                    return BleResult.Cancelled;
                }

                // Rssi is set only when the read succeeds, so after any other result it keeps its
                // earlier value (0 on a new instance).
                this.Rssi = this._connection.ReadRssi(1000, cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                // A lost link is reported by its own result, with error left null.
                return BleResult.ConnectionLost;
            }
            catch (Exception exception)
            {
                error = exception;
                return BleResult.UnknownError;
            }
        }

        /// <summary>
        /// Returns a string representing the operation and its parameter values
        /// </summary>
        /// <returns>A string describing the operation and its parameter values</returns>
        public override string ToString()
        {
            // X2 pads the handle to at least two hex digits, so handle 5 shows as "0x05".
            return string.Format("Read RSSI (Connection:0x{0:X2})", this._connection.Handle);
        }
    }
}
