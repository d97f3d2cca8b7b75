/*
 * Disconnects a connected peripheral by cancelling its connection through the central manager and
 * then waiting for the central's disconnect event. OnStart returns Disconnected at once if the
 * connection is already disconnected. Otherwise it captures the current native peripheral,
 * attaches the disconnect handler and cancels. The matching disconnect event finishes with
 * Success, and OnFinishing detaches the handler.
 */
namespace App.BleOperations
{
    using System;
    using System.Reflection;
    using System.Threading;
    using Talralor.BleLibrary;
    using Talralor.BleLibrary.Remote;
    using Talralor.DotNETLibrary.Log;
    using CoreBluetooth;
    using UIKit;

    internal class RemoteConnectOperation : BleOperation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private CBPeripheral nativePeripheral;

        public RemoteConnectOperation(PeripheralConnection connection, CentralManager context, int timeout, CancellationToken token)
            : base(connection, context, timeout, token)
        {
        }

        protected override void OnStart()
        {
            if (this.Connection.State == State.Disconnected)
            {
                this.Finish(BleResult.Disconnected);
                return;
            }

            // The Native peripherals might be updated since the object was created. 
            this.nativePeripheral = this.Connection.NativePeripheral;

            this.Context.PeripheralDisconnected += this.CentralManager_PeripheralDisconnected;

            if (new Version(UIDevice.CurrentDevice.SystemVersion) >= new Version(7, 0))
            {
                // On iOS 7 and later, a peripheral with a null Identifier is not cancelled and the
                // operation ends as Failed; earlier versions skip this check.
                if (this.nativePeripheral.Identifier == null)
                {
                    log.Warn("native Peripheral for this RemotePeripheral has an identify that is null. Assumed to be disconnected.");
                    this.Finish(BleResult.Failed);
                    return;
                }
            }

            this.Context.NativeCentral.CancelPeripheralConnection(this.nativePeripheral);
        }

        protected override void OnFinishing()
        {
            this.Context.PeripheralDisconnected -= this.CentralManager_PeripheralDisconnected;
            base.OnFinishing();
        }

        /// <summary>
        /// Only the disconnect of the peripheral captured in OnStart counts; events for other
        /// peripherals are ignored and the operation keeps waiting.
        /// </summary>
        private void CentralManager_PeripheralDisconnected(object sender, CBPeripheralErrorEventArgs e)
        {
            if (e.Peripheral != this.nativePeripheral)
            {
                return;
            }

            this.Finish(BleResult.Success);
        }

        public override string ToString()
        {
            return string.Format("Disconnect {0}", this.Connection.Uuid);
        }
    }
}
