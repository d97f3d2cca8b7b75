/*
 * Extends the shared peripheral interface with disposal and a connection priority request, offered
 * in both blocking and Task-returning forms.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Each member has an explicit value, so casts to and from int do not depend on order.
    /// </summary>
    public enum ConnectionPriority
    {
        Balanced = 0,
        High = 1,
        LowPower = 2
    }

    public interface IPeripheralAndroid : Talralor.BleLibrary.Remote.IPeripheral, IDisposable
    {
        /// <summary>
        /// Both forms take a default timeout of 2000 and an optional cancellation token.
        /// </summary>
        void UpdateConnectionPriority(ConnectionPriority requestedPriority, int timeout = 2000,
            CancellationToken cancellationToken = default(CancellationToken));

        Task UpdateConnectionPriorityAsync(ConnectionPriority requestedPriority, int timeout = 2000,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
