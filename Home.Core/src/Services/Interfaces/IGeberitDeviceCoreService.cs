using System;
using System.Threading.Tasks;
using ComLib;
using Home.Core.Models;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// Holds at most one connected device at a time, exposed through CurrentConnectedDevice.
    /// </summary>
    public interface IWeltaviaDeviceCoreService
    {
        WeltaviaDevice CurrentConnectedDevice { get; }

        /// <summary>
        /// Raised whenever the connection state changes, including a disconnect after a delay.
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Connect to geberit device.
        /// </summary>
        /// <returns>The connect.</returns>
        /// <param name="product">Product.</param>
        /// <param name="timeoutMillis">Timeout millis.</param>
        Task<WeltaviaDevice> Connect(IBleProduct product, int timeoutMillis = 5000);

        /// <summary>
        /// Disconnect the device with possible delay.
        /// </summary>
        /// <returns>The disconnect.</returns>
        /// <param name="delayMillis">Delay millis.</param>
        Task Disconnect(int delayMillis = 0);

        /// <summary>
        /// Cancels a potential delayed disconnect execution.
        /// </summary>
        void CancelDelayedDisconnect();

        /// <summary>
        /// Determines whether a device is connected.
        /// </summary>
        /// <returns><c>true</c> if this instance is device connected; otherwise, <c>false</c>.</returns>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the device variant of the connected device.
        /// </summary>
        WeltaviaDeviceVariant ConnectedDeviceVariant { get; }
    }
}
