/*
 * Starts device discovery by queueing a scan-parameters command and then a discover command. It
 * reports Success at once without waiting for any reply, so success only means both packets were
 * queued.
 */
using System.Threading;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BlueGiga.Local
{
    internal sealed class StartScanTask : TaskBase
    {
        /// <summary>
        /// Passed as the last argument of the scan-parameters command.
        /// </summary>
        private const int DISCARD_DUPLICATES = 1;
        private Central Central;
        private ILog Log { get { return Central.Log; } }

        internal StartScanTask(Central central)
        {
            Central = central;
        }

        protected override void Start(CancellationToken cancellationToken = new CancellationToken())
        {
            // Interval and window come from BleConfiguration and are sent before discover, so they
            // are in place when discovery starts.
            Central.EnqueuePacket(Central.BGAPIHostInternal.BuildSetScanParametersCommand(BleConfiguration.SearchScanInterval, BleConfiguration.SearchScanWindow, DISCARD_DUPLICATES), true);
            Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDiscoverCommand(1), true);

            Completed(BleResult.Success);
        }

        public override string ToString()
        {
            return "Start scan for devices";
        }
    }
}
