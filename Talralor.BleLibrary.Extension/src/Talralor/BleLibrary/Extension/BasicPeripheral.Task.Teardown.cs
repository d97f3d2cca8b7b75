/*
 * Disconnects a BasicPeripheral's native peripheral as a task and returns it to Idle whatever the
 * outcome. The disconnect is attempted only while connected. BleException results become the
 * return value, other exceptions are logged and rethrown, and the finally block resets State in
 * each case. Unlike establish, it has no state precondition, so it runs from any state.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extension
{
    internal sealed class TeardownTask : PeripheralTaskBase
    {
        public TeardownTask(BasicPeripheral basicPeripheral)
            : base(basicPeripheral)
        {
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int startCount, CancellationToken ct = default(CancellationToken))
        {
            exception = null;

            var nativePeripheral = Peripheral.Peripheral;

            try
            {
                Log.Info("Teardown started");

                // A missing native peripheral is a plain exception, so it is rethrown rather than
                // returned as a result; State still ends Idle.
                if (nativePeripheral == null) throw new Exception("Peripheral is not set");

                // An already disconnected peripheral skips the call and still counts as success.
                if (nativePeripheral.IsConnected)
                {
                    nativePeripheral.Disconnect(Peripheral.DisconnectTimeout, ct);
                }

                Peripheral.State = PeripheralState.Idle;
                Log.Info("Teardown done");
            }
            catch (BleException e)
            {
                Log.Info(string.Format("Teardown failed ({0})", e.Result));
                return e.Result;
            }
            catch (Exception e)
            {
                Log.Info("Teardown failed (" + e.Message + ")", e);
                throw;
            }
            finally
            {
                //make sure we always end in disconnected state
                Peripheral.State = PeripheralState.Idle;
            }

            return BleResult.Success;
        }

        public override string ToString()
        {
            return string.Format("Teardown (Address:{0})", Peripheral.Peripheral?.Address);
        }
    }
}
