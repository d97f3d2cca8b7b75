/*
 * Ends the link to a remote device through the central's host adapter, as a ConnectionTask whose
 * Run reports a BleResult instead of throwing. If the device is already in the Disconnected state
 * it returns OK without sending anything. Otherwise it asks for a disconnect with reason
 * RemoteUserTerminatedConnection, and any exception comes back through the out parameter with
 * BLE_RESULT_ERROR.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.Bluetooth.Core.Hci;
using Talralor.BleLibrary.Hci.Local;
using System;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class DisconnectOperation : ConnectionTask
    {
        internal DisconnectOperation(Central central, RemoteDevice remoteDevice) : base(central, remoteDevice)
        {
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The out parameter is cleared first so that both success paths leave it null.
            exception = null;
            try
            {
                // Already disconnected
                if (RemoteDevice.State == Talralor.BleLibrary.Remote.State.Disconnected)
                {
                    return BleResult.BLE_RESULT_OK;
                }

                // Run command
                Central.HostAdapter.Disconnect(Connection, HciErrorCode.RemoteUserTerminatedConnection, cancellationToken);

                return BleResult.BLE_RESULT_OK;
            }
            catch (Exception e)
            {
                exception = e;
                return BleResult.BLE_RESULT_ERROR;
            }
        }

        public override string ToString()
        {
            // The handle is shown in hex with at least two digits, so handle 1 prints as
            // "Disconnect (Connection:0x01)".
            return string.Format("Disconnect (Connection:0x{0:X2})", Connection.Handle);
        }
    }
}
