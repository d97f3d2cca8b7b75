/*
 * Runs the disconnect of one peripheral as a connection task. Run treats a peripheral that is
 * already disconnected as success. Otherwise it asks the central's host adapter to drop the link,
 * giving the remote-user-terminated reason. Any thrown exception is passed back through the out
 * parameter rather than escaping.
 */
using System;
using Talralor.Bluetooth.Core.Hci;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    internal sealed class DisconnectOperation : ConnectionTask
    {
        private readonly Talralor.Bluetooth.Adapter.IConnection connection;

        internal DisconnectOperation(Local.Central parent, Peripheral connection) : base(parent, connection)
        {
            this.connection = Connection;
        }

        public override BleResult Run(IAdapter host, out Exception exception, int _, CancellationToken forcedCancellationToken = default)
        {
            exception = null;

            try
            {
                // Checking the state first makes a repeated disconnect return Ok without calling
                // the adapter again.
                if (Peripheral.State == State.Disconnected)
                {
                    return BleResult.Ok;
                }

                Central.HostAdapter.Disconnect(connection, HciErrorCode.RemoteUserTerminatedConnection, forcedCancellationToken);
                return BleResult.Ok;
            }
            catch (Exception x)
            {
                exception = x;
                return BleResult.Exception;
            }
        }

        public override string ToString()
        {
            // The handle prints as hex padded to at least two digits, so a handle of 5 gives 0x05.
            return string.Format("Disconnect (Connection:0x{0:X2})", connection.Handle);
        }
    }
}
