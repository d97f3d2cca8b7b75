/*
 * Asks a connected peripheral to change its connection priority, mapping the library's priority
 * enum to Android's GattConnectionPriority. Run returns as soon as the request is accepted or
 * refused; it waits for no callback, so the timeout and cancellation token are not used.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary.Adapter;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class ConnectionPriorityTask : DeviceTask
    {
        public ConnectionPriority Priority { get; private set; }

        internal ConnectionPriorityTask(AndroidPeripheral remoteDevice, ConnectionPriority connectionPriority) : base(remoteDevice)
        {
            Priority = connectionPriority;
        }
        
        /// <summary>
        /// Convert the task to a string.
        /// </summary>
        /// <returns>A string describing the task.</returns>
        public override string ToString()
        {
            return $"Update connection priority (Address:{Device.Address}, Priority:{Priority})";
        }

        public override BleResult Run(IAdapter adapter, out Exception error, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            error = null;

            if (!Device.IsConnected)
            {
                return BleResult.NotConnected;
            }

            // Succeeded only means Android accepted the request; the priority change itself is not
            // confirmed here.
            if (!Device.Gatt.RequestConnectionPriority(ConvertConnectionPriority(Priority)))
            {
                return BleResult.Failed;
            }

            return BleResult.Succeeded;
        }

        /// <summary>
        /// All three library values have direct Android counterparts.
        /// </summary>
        private GattConnectionPriority ConvertConnectionPriority(ConnectionPriority connectionPriority)
        {
            switch (connectionPriority)
            {
                case ConnectionPriority.Balanced:
                    return GattConnectionPriority.Balanced;
                case ConnectionPriority.High:
                    return GattConnectionPriority.High;
                case ConnectionPriority.LowPower:
                    return GattConnectionPriority.LowPower;
                default:
                    // An unmapped value throws out of Run, because Run has no catch around the
                    // conversion.
                    throw new ArgumentOutOfRangeException(nameof(connectionPriority), connectionPriority, null);
            }
        }
    }
}
