/*
 * Stops discovery by queueing one end-procedure command and reporting Success right away. Success
 * here does not mean the adapter has confirmed the stop.
 */
using System.Threading;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BlueGiga.Local
{
    internal sealed class StopScanTask : TaskBase
    {
        private Central Central;
        private ILog Log { get { return Central.Log; } }

        internal StopScanTask(Central central)
        {
            Central = central;
        }

        protected override void Start(CancellationToken cancellationToken = new CancellationToken())
        {
            // Initialization queues the same end-procedure command, so scanning is also stopped
            // during setup.
            Central.EnqueuePacket(Central.BGAPIHostInternal.BuildEndProcedureCommand(), true);
            Completed(BleResult.Success);
        }

        public override string ToString()
        {
            return "Stop scan for devices";
        }
    }
}
