using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Base for operations bound to one peripheral. Subclasses set SuspendScan in their
    /// constructor.
    /// </summary>
    internal abstract class DeviceTask : ITask
    {
        private readonly AndroidPeripheral device;

        private bool suspendScan;

        public abstract BleResult Run(IAdapter adapter, out Exception error, int timeout,
            CancellationToken cancellationToken = default(CancellationToken));

        public AndroidPeripheral Device
        {
            get => device;
        }

        /// <summary>
        /// Should the central GAP role be suspended while performing the task.
        /// </summary>
        public bool SuspendScan
        {
            get => suspendScan;
            protected set => suspendScan = value;
        }

        internal DeviceTask(AndroidPeripheral remoteDevice)
        {
            device = remoteDevice;
            // Defaults to not suspending the scan; the tasks shown that pass a configuration value
            // replace it.
            SuspendScan = false;
        }

        /// <summary>
        /// Override this in subclasses to check if task is combatible with running
        /// in parallel with this task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>True if not parallel executable.</returns>
        public virtual bool IsParallelExecutionProhibited(ITask task)
        {
            return false;
        }
    }
}
