/*
 * Stops scanning. Run calls StopScan on the owning Central's host adapter and reports success;
 * ScanStartTask starts scanning through the same adapter.
 */
namespace Talralor.BleLibrary.Nordic.S140v7.Local
{
    using System;
    using System.Threading;
    using Talralor.BleLibrary.Adapter;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;

    internal sealed class ScanStopTask : ITask
    {
        private const string TaskName = "Talralor.BleLibrary.Nordic.S140v7.Local.TaskStopScan";

        private Central central;

        private ILog Log
        {
            get { return Central.Log; }
        }

        private Central Central
        {
            get { return this.central; }
            set { this.central = value; }
        }

        internal ScanStopTask(Central central)
        {
            Central = central;
        }

        public bool IsParallelExecutionProhibited(ITask task)
        {
            // False for every task passed in, so this task never asks to be kept apart from
            // another one.
            return false;
        }

        public BleResult Run(IAdapter adapter, out Exception exception, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            // SUCCESS follows whenever StopScan returns without throwing, and this task keeps no
            // record of whether a scan was running.
            Central.HostAdapter.StopScan();
            return BleResult.SUCCESS;
        }

        public override string ToString()
        {
            return "Stop scan for devices";
        }
    }
}
