/*
 * Represents one remote peripheral on top of PeripheralBase. It turns connect, disconnect, service
 * discovery and RSSI read requests into operations placed on a BleOperationQueue, then maps the
 * queue's OperationCompleted and ResultReceived notifications onto connection state changes and
 * PeripheralBase events. The Core methods only enqueue and return Success at once, so real
 * outcomes arrive later through ResultReceivedDelegate. A successful connect stores the
 * CBPeripheral, and from then on the central's disconnect and Bluetooth-state events drive
 * InvalidateState, which drops handlers, services and the native peripheral and sets DISCONNECTED.
 * Dispose detaches from the central and the queue and releases the queue.
 */
using System;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Local;
using CoreBluetooth;
using Foundation;
using System.Threading;

namespace App.BleOperations
{
    internal class PeripheralConnection :
        PeripheralBase
    {
        /// <summary>
        /// the central having this peripheral
        /// </summary>
        internal CentralManager CentralAdapter
        {
            get
            {
                // Central is held as the library base type; this cast throws InvalidCastException
                // if the peripheral was created with a central that is not a CentralManager.
                return (CentralManager)this.Central;
            }
        }

        /// <summary>
        /// a queue which outgoing operations are placed in one after the other
        /// </summary>
        private BleOperationQueue myOperationQueue;

        /// <summary>
        /// a queue which outgoing operations are placed in one after the other
        /// </summary>
        internal BleOperationQueue OperationQueue
        {
            get
            {
                return myOperationQueue;
            }
            private set
            {
                myOperationQueue = value;
            }
        }

        /// <summary>
        /// the CBPeripheral
        /// </summary>
        private CBPeripheral myPeripheral;

        /// <summary>
        /// the CBPeripheral
        /// </summary>
        internal CBPeripheral NativePeripheral
        {
            get
            {
                return myPeripheral;
            }
            private set
            {
                myPeripheral = value;
            }
        }

        protected override BleResult ConnectCore(
            int timeout,
            CancellationToken cancellationToken)
        {
            // The Success returned here only means the request was queued; the connect outcome is
            // reported later through ResultReceivedDelegate.
            this.OperationQueue.Enqueue(
                new ConnectPeripheralOperation(
                    this,
                    this.CentralAdapter,
                    timeout,
                    cancellationToken));

            return BleResult.Success;
        }

        protected override BleResult DisconnectCore(
        int timeout,
        CancellationToken cancellationToken)
        {
            // Disconnect is queued as a RemoteConnectOperation, and both queue handlers recognise
            // that type as the disconnect request.
            this.OperationQueue.Enqueue(
            new RemoteConnectOperation(
            this,
            this.CentralAdapter,
            timeout,
            cancellationToken));

            return BleResult.Success;
        }

        protected override BleResult DiscoverServicesCore(
        int timeout,
        CancellationToken cancellationToken)
        {
            // The discovered services replace the cached ones only when the queued operation later
            // reports Success.
            this.OperationQueue.Enqueue(
                new ServiceDiscoveryOperation(
                    this,
                    this.CentralAdapter,
                    timeout,
                    cancellationToken));

            return BleResult.Success;
        }

        protected override BleResult ReadRssiCore(
        int timeout,
        CancellationToken cancellationToken)
        {
            // The RSSI result is passed on through OnRssiRead once the queue reports it, whatever
            // the result is.
            this.OperationQueue.Enqueue(
            new RssiReadOperation(
            this,
            this.CentralAdapter,
            timeout,
            cancellationToken));

            return BleResult.Success;
        }

        /// <summary>
        /// call this whenever the peripheral view of the world
        /// becomes invalid
        /// </summary>
        private void InvalidateState()
        {
            // Handlers are removed first so central events stop reaching this object before its
            // state is torn down. Listeners see DISCONNECTED only after services and the native
            // peripheral are gone.
            UnregisterEvents();

            ClearServices();

            NativePeripheral = null;

            OnStateChanged(Talralor.BleLibrary.Remote.State.DISCONNECTED);
        }

        /// <summary>
        /// attach to the events of the central
        /// </summary>
        private void RegisterEvents()
        {
            // These central events cover all peripherals, which is why
            // CentralPeripheralDisconnected compares against NativePeripheral.
            CentralAdapter.PeripheralDisconnected +=
                new EventHandler<CBPeripheralErrorEventArgs>(
                CentralPeripheralDisconnected);

            Central.BluetoothStateChanged +=
                new EventHandler<BluetoothStateChangedEventArgs>(
                BluetoothStateChangedDelegate);
        }

        /// <summary>
        /// detach from the events of the central
        /// </summary>
        private void UnregisterEvents()
        {
            // This is also called from InvalidateState and Dispose, so it can run when no matching
            // registration exists.
            CentralAdapter.PeripheralDisconnected -=
                new EventHandler<CBPeripheralErrorEventArgs>(
                CentralPeripheralDisconnected);

            Central.BluetoothStateChanged -=
                new EventHandler<BluetoothStateChangedEventArgs>(
                BluetoothStateChangedDelegate);
        }

        /// <summary>
        /// handle operations of the queue
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OperationCompletedDelegate(object sender, ItemEventArgs args)
        {
            ConnectPeripheralOperation connectPeripheral;

            connectPeripheral = args.Item
                as ConnectPeripheralOperation;

            if (connectPeripheral != null)
            {
                // Central handlers are attached whenever a connect operation comes out of the
                // queue, whatever its result.
                RegisterEvents();

                OnStateChanged(Talralor.BleLibrary.Remote.State.CONNECTING);
            }

            if (args.Item is RemoteConnectOperation)
            {
                // A disconnect item moves the state to DISCONNECTING only if the peripheral has
                // not already reached DISCONNECTED, for example after a drop reported by the
                // central.
                if (this.State != Talralor.BleLibrary.Remote.State.DISCONNECTED)
                {
                    OnStateChanged(Talralor.BleLibrary.Remote.State.DISCONNECTING);
                }
            }
        }

        /// <summary>
        /// handle results of the queue
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">BleResultEventArgs</param>
        private void ResultReceivedDelegate(
            object sender,
            BleResultEventArgs args)
        {
            ConnectPeripheralOperation connectPeripheral =
                args.Source as ConnectPeripheralOperation;

            if (connectPeripheral != null)
            {
                // Success stores the operation's Connection as NativePeripheral and sets
                // CONNECTED. ALREADY_CONNECTED sets CONNECTED without touching NativePeripheral.
                // Any other result resets the peripheral through InvalidateState.
                if (args.Result == BleResult.Success)
                {
                    NativePeripheral = connectPeripheral.Connection;

                    OnStateChanged(Talralor.BleLibrary.Remote.State.CONNECTED);
                }
                else if (args.Result == BleResult.ALREADY_CONNECTED)
                {
                    Logger.InfoFormat("Peripheral is already connected");

                    OnStateChanged(Talralor.BleLibrary.Remote.State.CONNECTED);
                }
                else
                {
                    Logger.Error(
                        string.Format("Connect failed with status {0}",
                        args.Result));

                    InvalidateState();
                }

                // Only Success raises Connected and ConnectSucceeded. Every other result,
                // ALREADY_CONNECTED included, raises ConnectFailed carrying that result, even
                // though the state was set to CONNECTED above.
                if (args.Result == BleResult.Success)
                {
                    OnConnected(this, new ConnectedEventArgs());

                    OnConnectSucceeded(
                        this,
                        new ConnectSucceededEventArgs());
                }
                else
                {
                    OnConnectFailed(
                        this,
                        new ConnectFailedEventArgs(args.Result));
                }
            }

            RemoteConnectOperation disconnectPeripheral =
                args.Source as RemoteConnectOperation;

            if (disconnectPeripheral != null)
            {
                // A failed disconnect is only logged and reported through DisconnectFailed. The
                // state changes when the central reports the disconnect, through
                // CentralPeripheralDisconnected.
                if (args.Result != BleResult.Success)
                {
                    Logger.Error(
                        string.Format("Disconnect failed with status {0}",
                        args.Result));
                }

                if (args.Result == BleResult.Success)
                {
                    OnDisconnectSucceeded(
                        this,
                        new DisconnectSucceededEventArgs());
                }
                else
                {
                    OnDisconnectFailed(
                        this,
                        new DisconnectFailedEventArgs(args.Result));
                }
            }

            ServiceDiscoveryOperation discoverServices =
                args.Source as ServiceDiscoveryOperation;

            if (discoverServices != null)
            {
                // On failure the previously known services are kept, and ServicesDiscovered still
                // fires with the failing result.
                if (args.Result == BleResult.Success)
                {
                    ClearServices();

                    AddServices(discoverServices.Connection);
                }

                OnServicesDiscovered(
                    new ServicesDiscoveredEventArgs(args.Result));
            }

            RssiReadOperation readRssi =
                args.Source as RssiReadOperation;

            if (readRssi != null)
            {
                // RssiRead fires for every result; the result travels in the event args next to
                // the operation's Connection value.
                OnRssiRead(
                    new RssiReadEventArgs(
                    this,
                    readRssi.Connection,
                    args.Result));
            }
        }

        /// <summary>
        /// Handle BluetoothStateChanged events.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void BluetoothStateChangedDelegate(
            object sender,
            BluetoothStateChangedEventArgs args)
        {
            // Only a change away from Active counts; a change between two non-Active states, or
            // into Active, is ignored.
            if (args.PrevStatus == BluetoothState.Active &&
                args.NewStatus != BluetoothState.Active)
            {
                if (this.State != Talralor.BleLibrary.Remote.State.DISCONNECTED)
                {
                    InvalidateState();

                    // PERIPHERAL_NOT_MANAGED marks the loss of Bluetooth itself, as opposed to the
                    // NO_DETAILS drop reported by the central.
                    OnDisconnected(
                        this,
                        new DisconnectedEventArgs(
                        DisconnectReason.PERIPHERAL_NOT_MANAGED));
                }
            }
        }

        /// <summary>
        /// Handle PeripheralDisconnected events.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void CentralPeripheralDisconnected(
            object sender,
            CBPeripheralErrorEventArgs args)
        {
            // A reference match against the cached CBPeripheral keeps disconnects of other
            // peripherals on the same central from resetting this one.
            if (object.ReferenceEquals(args.Peripheral, this.NativePeripheral))
            {
                InvalidateState();

                // A drop is reported as NO_DETAILS, whether or not it followed a requested
                // disconnect.
                OnDisconnected(
                    this,
                    new DisconnectedEventArgs(
                    DisconnectReason.NO_DETAILS));
            }
        }

        /// <summary>
        /// fire RssiRead event
        /// </summary>
        /// <param name="args">RssiReadEventArgs</param>
        protected virtual void OnRssiRead(RssiReadEventArgs args)
        {
            // Supplies this object as sender to the two-argument PeripheralBase form; subclasses
            // can override this one-argument form.
            OnRssiRead(
                this,
                args);
        }

        /// <summary>
        /// fire ServicesDiscovered event
        /// </summary>
        /// <param name="args">ServicesDiscoveredEventArgs</param>
        protected virtual void OnServicesDiscovered(ServicesDiscoveredEventArgs args)
        {
            // Supplies this object as sender to the two-argument PeripheralBase form; subclasses
            // can override this one-argument form.
            OnServicesDiscovered(
                this,
                args);
        }

        public override void Dispose()
        {
            // Central handlers go first, then the base class is disposed. Queue handlers are
            // removed before the queue is disposed, so no queued result reaches this object
            // afterwards.
            UnregisterEvents();

            base.Dispose();

            if (OperationQueue != null)
            {
                // stop processing the queue events
                OperationQueue.OperationCompleted -=
                    new EventHandler<ItemEventArgs>(OperationCompletedDelegate);

                OperationQueue.ResultReceived -=
                    new EventHandler<BleResultEventArgs>(ResultReceivedDelegate);

                OperationQueue.Dispose();

                // no more outgoing operations
                OperationQueue = null;
            }
        }
    }
}
