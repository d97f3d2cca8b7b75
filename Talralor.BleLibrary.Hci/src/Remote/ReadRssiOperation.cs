/*
 * Reads the signal strength of an open connection and stores it in Rssi for the caller to pick up
 * after Run. A closed link gives NOT_CONNECTED and a dropped link gives LINK_LOSS, with no
 * exception in either case. Any other exception is returned through the out parameter with
 * BLE_RESULT_ERROR.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.Bluetooth.Adapter;
using System;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class ReadRssiOperation : ConnectionTask
    {
        /// <summary>
        /// Signed byte, 0 by default. It keeps its previous value when Run returns before the read
        /// succeeds.
        /// </summary>
        public sbyte Rssi { get; private set; }

        internal ReadRssiOperation(Central central, RemoteDevice remoteDevice) : base(central, remoteDevice)
        {
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            exception = null;
            try
            {
                if (Connection.IsDisconnected)
                {
                    return BleResult.BLE_RESULT_NOT_CONNECTED;
                }

                // Passes the fixed value 1000 to ReadRssi rather than the timeout argument.
                Rssi = Connection.ReadRssi(1000, cancellationToken);

                return BleResult.BLE_RESULT_OK;
            }
            catch (ConnectionLostException)
            {
                return BleResult.BLE_RESULT_LINK_LOSS;
            }
            catch (Exception e)
            {
                exception = e;
                return BleResult.BLE_RESULT_ERROR;
            }
        }

        public override string ToString()
        {
            // The handle is shown in hex with at least two digits, so handle 10 prints as
            // "Connection:0x0A".
            return string.Format("Read RSSI (Connection:0x{0:X2})", Connection.Handle);
        }
    }
}
