/*
 * Asks for the maximum transmit payload size on an existing connection to be changed to the octet
 * count given at construction. Run checks that the link is still up and forwards MaxTxOctets with
 * the task's timeout and cancellation token. A lost link maps to ConnectionFailed and other
 * failures to Exception.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using System;
using System.Threading;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class UpdateDataLengthTask : ConnectionTask
    {
        ushort _maxTxOctets;
        public ushort MaxTxOctets { get => _maxTxOctets; private set => _maxTxOctets = value; }

        internal UpdateDataLengthTask(Central central, RemoteDevice remoteDevice, ushort txOctets)
            : base(central, remoteDevice)
        {

            // The value is stored as given and passed unchanged to Connection.UpdateDataLength
            // when Run executes.
            MaxTxOctets = txOctets;

        }

        public override BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;

            try
            {
                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;//No connection now

                // Unlike the connection-parameter and PHY tasks, this call receives the caller's
                // taskExecutionTimeOut rather than a fixed value.
                Connection.UpdateDataLength(MaxTxOctets, taskExecutionTimeOut, cancellationToken);

                return BleResult.Success;
            }
            catch (ConnectionLostException)
            {
                return BleResult.ConnectionFailed;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.Exception;
            }
        }

        public override string ToString()
        {
            return $"Update data length (Connection:0x{Connection.Handle:X2} MaxTxOctets:{MaxTxOctets})";
        }

    }
}
