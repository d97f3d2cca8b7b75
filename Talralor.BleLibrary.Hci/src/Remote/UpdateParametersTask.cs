/*
 * Requests new connection parameters for an existing link from a ParameterSet supplied at
 * construction. Run forwards the set's interval, slave latency and supervision timeout to the
 * connection. A lost link maps to ConnectionFailed and other failures to Exception.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using System;
using System.Threading;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class UpdateParametersTask : ConnectionTask
    {
        ParameterSet _parameters;
        public ParameterSet Parameters { get => _parameters; private set => _parameters = value; }

        internal UpdateParametersTask(Central central, RemoteDevice remoteDevice, ParameterSet connectionParameters)
            : base(central, remoteDevice)
        {
            
            Parameters = connectionParameters;
            
        }

        public override BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            
            try
            {
                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;//No connection now

                // Parameters.Interval is passed as both of the first two arguments, and the
                // timeout is the fixed 1000 rather than taskExecutionTimeOut. A null Parameters
                // throws here and is returned as BleResult.Exception.
                Connection.UpdateParameters(Parameters.Interval, Parameters.Interval, Parameters.SlaveLatency, Parameters.SupervisionTimeout, 1000, cancellationToken);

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
            return $"Update connection parameters (Connection:0x{Connection.Handle:X2} {Parameters})";
        }

    }
}
