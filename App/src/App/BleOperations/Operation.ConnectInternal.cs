/*
 * Connects one peripheral through the central manager as a timed, cancellable BLE operation.
 * OnStart requires Bluetooth to be powered on and the peripheral not yet connected. It then
 * attaches four central-manager handlers, looks up the native peripheral by UUID and asks the
 * central to connect. The first matching connected, failed, disconnected or state-changed event
 * finishes the operation. OnFinishing detaches the handlers, and OnCompleted cancels the pending
 * connection for any result other than Success or InvalidOperation.
 */
namespace App.BleOperations
{
    using System;
    using System.Reflection;
    using System.Threading;
    using Talralor.BleLibrary;
    using Talralor.BleLibrary.Local;
    using Talralor.DotNETLibrary.Log;
    using CoreBluetooth;
    using UIKit;

    internal class ConnectPeripheralOperation : BleOperation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Native peripheral found in OnStart; it is null until then and stays null if the lookup
        /// fails, which lets OnCompleted skip cancelling.
        /// </summary>
        private CBPeripheral nativePeripheral;

        public ConnectPeripheralOperation(PeripheralConnection connection, CentralManager context, int timeout, CancellationToken token)
            : base(connection, context, timeout, token)
        {
            this.Connection = null;
        }

        /// <summary>
        /// Hides the base Connection, which is still reached as base.Connection for the UUID and
        /// connected state; this one exposes the native peripheral that every event handler
        /// compares against.
        /// </summary>
        public new CBPeripheral Connection
        {
            get { return this.nativePeripheral; }

            private set { this.nativePeripheral = value; }
        }

        protected override void OnStart()
        {
            if (this.Context.BluetoothState != BluetoothState.PoweredOn)
            {
                this.Finish(BleResult.BluetoothProblem);
                return;
            }

            if (base.Connection.IsConnected == true)
            {
                this.Finish(BleResult.InvalidOperation);
                return;
            }

            // Handlers are attached before the connect request, so its outcome event cannot arrive
            // before anything is listening.
            this.Context.PeripheralConnected += this.ConnectedPeripheral;
            this.Context.PeripheralConnectFailed += this.ConnectPeripheralFailed;
            this.Context.PeripheralDisconnected += this.LocalManager_DisconnectedPeripheral;
            this.Context.BluetoothStateChanged += this.LocalManager_BluetoothStateChanged;

            // We need to set the native Peripheral so a connect or disconnect can be called.
            this.Connection = this.RetrievePeripheral(base.Connection.Uuid.ToString());

            if (this.Connection == null)
            {
                log.Error("No native peripheral found for " + base.Connection.Uuid);
                this.Finish(BleResult.ConnectFailed);
                return;
            }

            // On iOS 7 and later a peripheral with a null Identifier is refused; older versions
            // connect without that check. For example, SystemVersion "6.1" parses to 6.1, which is
            // below 7.0, so the else branch connects directly.
            if (new Version(UIDevice.CurrentDevice.SystemVersion) >= new Version(7, 0))
            {
                if (this.Connection.Identifier != null)
                {
                    this.Context.NativeCentral.ConnectPeripheral(this.Connection, (PeripheralConnectionOptions)null);
                }
                else
                {
                    log.Warn("native Peripheral for this RemotePeripheral has an identify that is null. Connect failed.");
                    this.Finish(BleResult.Failed);
                    return;
                }
            }
            else
            {
                this.Context.NativeCentral.ConnectPeripheral(this.Connection, (PeripheralConnectionOptions)null);
            }
        }

        protected override void OnFinishing()
        {
            this.Context.PeripheralConnected -= this.ConnectedPeripheral;
            this.Context.PeripheralConnectFailed -= this.ConnectPeripheralFailed;
            this.Context.PeripheralDisconnected -= this.LocalManager_DisconnectedPeripheral;
            this.Context.BluetoothStateChanged -= this.LocalManager_BluetoothStateChanged;
            base.OnFinishing();
        }

        /// <summary>
        /// The central raises these events for every peripheral it manages, so each handler ignores
        /// events whose peripheral is not the one being connected.
        /// </summary>
        private void ConnectedPeripheral(object sender, CBPeripheralEventArgs e)
        {
            if (e.Peripheral != this.Connection)
            {
                return;
            }

            this.Finish(BleResult.Success);
        }

        private void ConnectPeripheralFailed(object sender, CBPeripheralErrorEventArgs e)
        {
            if (e.Peripheral != this.Connection)
            {
                return;
            }

            this.Finish(BleResult.ConnectFailed);
        }

        private void LocalManager_DisconnectedPeripheral(object sender, CBPeripheralErrorEventArgs e)
        {
            if (e.Peripheral != this.Connection)
            {
                return;
            }

            this.Finish(BleResult.ConnectFailed);
        }

        /// <summary>
        /// Any Bluetooth state change, whatever state it reports, ends the operation with
        /// BluetoothProblem.
        /// </summary>
        private void LocalManager_BluetoothStateChanged(object sender, BluetoothStateChangedEventArgs e)
        {
            this.Finish(BleResult.BluetoothProblem);
        }

        protected override void OnCompleted(BleResult result)
        {
            var p = this.Connection;
            // A ConnectFailed or BluetoothProblem ending can leave a connection attempt pending,
            // so it is cancelled. InvalidOperation means the peripheral was already connected, and
            // cancelling then would drop that existing link.
            if (p != null && result != BleResult.Success && result != BleResult.InvalidOperation)
            {
                this.Context.NativeCentral.CancelPeripheralConnection(this.Connection);
            }
        }

        /// <summary>
        /// Wraps the UUID string in a one-element NSUuid array and asks the central for peripherals
        /// it already knows by that identifier. It returns the first match, or null when none comes
        /// back.
        /// </summary>
        internal CBPeripheral RetrievePeripheral(string uuid)
        {
            var n = new Foundation.NSUuid(uuid);
            var t = new Foundation.NSUuid[1];
            t[0] = n;
            var m = this.Context.NativeCentral.RetrievePeripheralsWithIdentifiers(t);
            if (m.Length > 0)
            {
                return m[0];
            }

            return null; // No peripheral is associated with the specified uuid.
        }

        public override string ToString()
        {
            return string.Format("Connect {0}", base.Connection.Uuid);
        }
    }
}
