/*
 * Work item run with an IAdapter that returns a BleResult plus an out Exception;
 * IsParallelExecutionProhibited checks it against another ITask.
 */
using Talralor.BleLibrary.Adapter;
using System;
using System.Threading;

namespace Talralor.BleLibrary.Utility
{
    public interface ITask
    {
        bool IsParallelExecutionProhibited(ITask task);

        BleResult Run(IAdapter adapter, out Exception innerException, int timeout, CancellationToken cancellationToken = default(CancellationToken));
    }
}
