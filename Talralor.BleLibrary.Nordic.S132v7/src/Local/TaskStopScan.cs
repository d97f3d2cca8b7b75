using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    /// <summary>Task to stop scan for nearby Bluetooth devices.</summary>
    internal sealed class TaskStopScan : ITask
    {
        const String LogName = "Talralor.BleLibrary.Nordic.S132v7.Local.TaskStopScan";
        Central futureCentral;

        #region Properties

        ILog Logger { get { return FutureCentral.Log; } }
        Central FutureCentral { get { return futureCentral; } set { futureCentral = value; } }

        #endregion

        #region Construction

        /// <param name="futureCentral">Central object that this task must be executed on.</param>
        internal TaskStopScan(Central futureCentral)
        {
            FutureCentral = futureCentral;
        }

        #endregion

        #region Functions

        /// <summary>Returns false, as other tasks can run while this task is executed.</summary>
        public Boolean IsParallelExecutionProhibited(ITask task)
        {
            // No task is ever blocked from running in parallel with this one.
            return false;
        }

        /// <summary>Run the task defined by this interface by executing the needed adapter calls.</summary>
        /// <param name="adapter">Adapter used to execute the task.</param>
        /// <param name="innerException">Exception, if any occurs during execution.</param>
        /// <param name="msTimeout">Millisecond timeout for task completion</param>
        public BleResult Run(IAdapter adapter, out Exception innerException, Int32 msTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Assigned on every path because it is an out parameter; nothing is caught, so errors
            // propagate as exceptions.
            innerException = null;

            // Only the central's own host adapter is stopped; the adapter argument and the timeout
            // are not used.
            FutureCentral.HostAdapter.StopScan();

            // Success is reported once the stop call returns without throwing.
            return BleResult.BleSuccess;
        }

        /// <summary>Return a human readable string representation of this object.</summary>
        public override String ToString() { return String.Format("Stop scan for devices"); }

        #endregion
    }
}
