/*
 * Common base for tasks that act on an existing connection. It captures the device's connection at
 * construction and refuses to build a task for a device that is not connected. Each subclass
 * supplies its own Run.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core.Gatt;
using System;
using System.Threading;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal abstract class ConnectionTask : ITask
    {
        public RemoteDevice RemoteDevice { get; }
        public Central Central { get; }
        public Talralor.Bluetooth.Adapter.IConnection Connection { get; }
        protected Talralor.DotNETLibrary.Log.ILog Log => Central.Log;

        public abstract BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken));

        internal ConnectionTask(Central central, RemoteDevice remoteDevice)
        {

            Central = central;
            RemoteDevice = remoteDevice;
            // Connection is snapshotted here, so a later change to RemoteDevice.Connection does
            // not reach this task. Subclasses recheck IsDisconnected in Run because the link may
            // drop between construction and execution.
            Connection = RemoteDevice.Connection;

            if (!RemoteDevice.IsConnected || Connection == null || RemoteDevice.IsDisconnected)
                throw new BleException(BleResult.NotConnected);
        }

        public virtual bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }
    }
}
