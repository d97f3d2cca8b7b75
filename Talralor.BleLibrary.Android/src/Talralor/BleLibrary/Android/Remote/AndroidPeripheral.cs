/*
 * Implements a remote BLE peripheral on Android by wrapping each operation (connect, disconnect,
 * service discovery, RSSI, ATT MTU, PHY, connection priority) in a task object and running it
 * through one sequential task controller per peripheral. GATT callbacks come in through the Raise
 * methods, which copy any values they need and queue the event and state update on the central's
 * execution queue. The controller's TaskStarted and TaskCompleted handlers update the peripheral
 * state, register and unregister scan suspension with the central, publish discovered services and
 * raise Connected. The GATT handle and the controller are shared state, released by
 * ResetProperties and by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Android.Service;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
// The peripheral's state enum; Android.Bluetooth has a State of its own.
using State = Talralor.BleLibrary.Remote.State;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class AndroidPeripheral : PeripheralBase, IPeripheralAndroid
    {
        #region Static Fields and Constants

        /// <summary>
        /// Default timeout for connection priority updates; the task controller receives it
        /// unchanged as the timeout.
        /// </summary>
        internal const int ConnectionPriorityChangeTimeoutDefault = 2000;

        #endregion

        #region Instance Fields

        readonly IBond mBond;

        /// <summary>
        /// Set through the Gatt property. ResetProperties closes and clears it unless GATT
        /// instances are configured for reuse, and Dispose always closes and clears it.
        /// </summary>
        BluetoothGatt mBluetoothGatt;
        /// <summary>
        /// Created lazily by the TaskController property, which also hooks TaskStarted and
        /// TaskCompleted. Dispose unhooks both and disposes it.
        /// </summary>
        TaskControllerSequential mTaskController;
        /// <summary>
        /// Created on the first connect and kept, so every later ConnectTask for this peripheral
        /// gets the same forwarder.
        /// </summary>
        GattCallbackForwarder mGattCallback;

        #endregion

        #region Events

        /// <summary>
        /// Each event starts with an empty delegate, so the Raise methods can invoke it without a
        /// null check when nobody has subscribed.
        /// </summary>
        internal event EventHandler<CharacteristicChangedEvent> CharacteristicChanged = delegate { };
        internal event EventHandler<CharacteristicReadEvent> CharacteristicRead = delegate { };
        internal event EventHandler<CharacteristicWriteEvent> CharacteristicWritten = delegate { };
        internal event EventHandler<DescriptorWriteEvent> DescriptorWritten = delegate { };
        internal event EventHandler<ConnectionStateEvent> ConnectionStateChanged = delegate { };
        internal event EventHandler<MtuChangedEvent> RssiRead = delegate { };
        internal event EventHandler<ServicesDiscoveredEvent> ServicesDiscovered = delegate { };
        internal event EventHandler<ReadRemoteRssiEvent> MtuChanged = delegate { };
        internal event EventHandler<PhyUpdateEvent> PhyUpdated = delegate { };

        #endregion

        #region Constructors and Destructors

        internal AndroidPeripheral(AndroidCentral central, Uuid address, BluetoothAddress nativeAddress, string name)
            : base(central, address, nativeAddress, name)
        {
            // Starts with no PHY and an ATT MTU of 0. Both get real values only once a connection
            // is reported, and ResetProperties restores these same values.
            SetPhy(null);
            SetAttMtu(0);
            // Lets an adapter shutdown be reported as a disconnection. Dispose removes the
            // subscription again.
            central.BluetoothStateChanged += BluetoothStateChangedHandler;
        }

        #endregion

        #region Public interface

        public override IBond Bond => mBond;

        /// <summary>
        /// Runs synchronously on the calling thread. It fails with PeripheralNotConnected before
        /// queuing anything if there is no connection. Any failure from the queued task, including
        /// the Unsupported error for old Android versions, is logged as a warning and rethrown
        /// unchanged.
        /// </summary>
        public void UpdateConnectionPriority(ConnectionPriority priority, int timeout = ConnectionPriorityChangeTimeoutDefault, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            LicenseProvider.GetValidator().styb();
            if (!IsConnected)
            {
                Log.Error($"Failed to update connection priority, peripheral is not connected");
                throw ExceptionHelper.ResultToException(BleResult.PeripheralNotConnected, $"Update of the connection priority only possible if peripheral is connected");
            }
            Log.Info($"Request connection priority update... ({priority})");
            try
            {
                UpdateConnectionPriorityInternal(priority, timeout, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to update connection priority", ex);
                throw;
            }
        }

        /// <summary>
        /// The token goes both to Task.Run and to the synchronous call. A token already cancelled
        /// stops the work before it starts, and a later cancellation reaches the task controller.
        /// </summary>
        public Task UpdateConnectionPriorityAsync(ConnectionPriority priority, int timeout = ConnectionPriorityChangeTimeoutDefault, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            return Task.Run(() => UpdateConnectionPriority(priority, timeout, cancellationToken), cancellationToken);
        }

        #endregion

        #region Methods from base class

        /// <summary>
        /// Only queues the connect. The Connecting state, and the Connected state or the reset,
        /// come from TaskStarted and TaskCompleted.
        /// </summary>
        protected override void ConnectCore(int timeout, CancellationToken cancellationToken)
        {
            if (mGattCallback == null)
            {
                mGattCallback = new GattCallbackForwarder(this);
            }
            // An infinite timeout or any value above 30000 sets the flag. For example, 45000 gives
            // true and 10000 gives false. ConnectTask receives the flag while the controller still
            // gets the original timeout.
            bool timeoutDisabled = timeout == Timeout.Infinite || timeout > 30000;
            ConnectTask task = new ConnectTask(this, mGattCallback, timeoutDisabled);
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override void DisconnectCore(int timeout, CancellationToken cancellationToken)
        {
            DisconnectTask task = new DisconnectTask(this);
            TaskController.Run(task, timeout, cancellationToken);
        }

        /// <summary>
        /// The task's full list is what TaskCompleted stores on the peripheral. The uuids filter
        /// applies only to this return value: with uuids [A] and discovered services [A, B] the
        /// caller gets [A], an empty uuids list gives an empty result, and null gives all services.
        /// </summary>
        protected override List<IService> DiscoverServicesCore(IReadOnlyList<Uuid> uuids, int timeout, CancellationToken cancellationToken)
        {
            DiscoverServicesTask task = new DiscoverServicesTask(this);
            TaskController.Run(task, timeout, cancellationToken);
            return uuids != null ? new List<IService>(task.Services.Where(s => uuids.Contains(s.Uuid))) : new List<IService>(task.Services);
        }

        protected override int ReadRssiCore(int timeout, CancellationToken cancellationToken)
        {
            ReadRssiTask task = new ReadRssiTask(this);
            TaskController.Run(task, timeout, cancellationToken);
            return task.Rssi;
        }

        protected override int ExchangeAttMtuCore(int attMtu, int timeout, CancellationToken cancellationToken)
        {
            // Checks the API level before anything is queued, so an unsupported request never
            // reaches the controller. API level 21 is the first release above Android 4.x.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                throw new BleException(BleResult.Unsupported, "ATT MTU Exchange not supported on Android 4.x");
            }
            ExchangeMtuOperation task = new ExchangeMtuOperation(this, attMtu);
            TaskController.Run(task, timeout, cancellationToken);
            // The stored ATT MTU is not set here. RaiseMtuChanged sets it when the MTU callback
            // reports success.
            return task.NegotiatedMtu;
        }

        protected override void UpdatePhyCore(PhySet phyPreferenceSet, int timeout, CancellationToken cancellationToken)
        {
            // PHY updates need API level 26. Lower levels fail at once with Unsupported.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                throw new BleException(BleResult.Unsupported, "Phy update not supported below Android 8.x");
            }
            SetPhyTask task = new SetPhyTask(this, phyPreferenceSet);
            TaskController.Run(task, timeout, cancellationToken);
        }

        private void UpdateConnectionPriorityInternal(ConnectionPriority priority, int timeout, CancellationToken cancellationToken)
        {
            if ((int)Build.VERSION.SdkInt < 21)
            {
                throw new BleException(BleResult.Unsupported, "Connection priority not supported on Android 4.x");
            }
            ConnectionPriorityTask task = new ConnectionPriorityTask(this, priority);
            TaskController.Run(task, timeout, cancellationToken);
        }

        /// <summary>
        /// Returns the peripheral to the same values it had after construction. Pass disconnect as
        /// true only when a pending connection must also be torn down, as after a connect timeout.
        /// When GATT instances are reused, the handle stays open for the next connect and only the
        /// services, PHY, MTU and state are reset.
        /// </summary>
        private void ResetProperties(bool disconnect)
        {
            if (mBluetoothGatt != null)
            {
                if (disconnect)
                {
                    mBluetoothGatt.Disconnect();
                }
                if (BleConfiguration.ReuseGattInstance == false && mBluetoothGatt != null)
                {
                    try
                    {
                        mBluetoothGatt.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Failed to close BleutoothGatt", ex);
                    }
                    finally
                    {
                        mBluetoothGatt = null;
                    }
                }
            }
            // The state is set last, so observers of the Disconnected state already see cleared
            // services, no PHY and an MTU of 0.
            ClearServices();
            SetPhy(null);
            SetAttMtu(0);
            SetState(State.Disconnected);
        }

        /// <summary>
        /// Unregisters from scan suspension in case a suspending task was still running. The GATT
        /// handle is closed whatever the reuse setting is. The controller's events are unhooked
        /// before it is disposed, so its completion cannot call back into a disposed peripheral.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((AndroidCentral)Central).BluetoothStateChanged -= BluetoothStateChangedHandler;
                ((AndroidCentral)Central).UnregisterSuspendingPeripheral(this);
                if (mBluetoothGatt != null)
                {
                    try
                    {
                        mBluetoothGatt.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Failed to close BluetoothGatt", ex);
                    }
                    finally
                    {
                        mBluetoothGatt = null;
                    }
                }
                if (mTaskController != null)
                {
                    mTaskController.TaskStarted -= TaskStarted;
                    mTaskController.TaskCompleted -= TaskCompleted;
                    mTaskController.Dispose();
                    mTaskController = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Every callback-driven event and state change goes through the central's execution queue.
        /// If Central is not an AndroidCentral, the action is dropped without running.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            (Central as AndroidCentral)?.ExecutionQueue.QueueUserWorkItem(state => action(), null);
        }

        /// <summary>
        /// Statuses without a specific mapping, including any vendor-specific code, all become the
        /// generic GattError.
        /// </summary>
        internal static BleResult ToBleResult(GattStatus status)
        {
            switch (status)
            {
                case GattStatus.Success:
                    return BleResult.Success;
                case GattStatus.InsufficientAuthentication:
                    return BleResult.AttInsufficientAuthentication;
                case GattStatus.InsufficientEncryption:
                    return BleResult.AttInsufficientEncryption;
                case GattStatus.ReadNotPermitted:
                    return BleResult.AttReadNotPermitted;
                case GattStatus.RequestNotSupported:
                    return BleResult.AttRequestNotSupported;
                case GattStatus.WriteNotPermitted:
                    return BleResult.AttWriteNotPermitted;
                case GattStatus.InvalidAttributeLength:
                    return BleResult.AttInvalidAttributeValueLength;
                case GattStatus.InvalidOffset:
                    return BleResult.AttInvalidOffset;
                default:
                    return BleResult.GattError;
            }
        }

        /// <summary>
        /// The lock ensures only one controller is created and its events hooked once when several
        /// threads ask for it at the same time. The field is read again outside the lock, so a
        /// Dispose that runs concurrently can make this return null.
        /// </summary>
        internal TaskControllerSequential TaskController
        {
            get
            {
                lock (this)
                {
                    if (mTaskController == null)
                    {
                        mTaskController = new TaskControllerSequential(Central.Adapter, Log);
                        mTaskController.TaskStarted += TaskStarted;
                        mTaskController.TaskCompleted += TaskCompleted;
                    }
                }
                return mTaskController;
            }
        }
        internal BluetoothGatt Gatt
        {
            get
            {
                return mBluetoothGatt;
            }
            set
            {
                mBluetoothGatt = value;
            }
        }

        /// <summary>
        /// The nameof parts give the logger name Talralor.BleLibrary.Android.Remote.Peripheral.
        /// </summary>
        protected override string LoggerName => $"{nameof(Talralor)}.{nameof(BleLibrary)}.{nameof(BleLibrary.Android)}.{nameof(Remote)}.Peripheral";

        #region Callbacks
        #region Gatt callbacks
        internal void RaiseCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // The value is read on the callback thread, so the event carries the bytes as they
            // were when the callback fired, not as they are when the queued action runs.
            byte[] bytes = characteristic.GetValue();
            RunOnUiThread(() =>
            {
                Log.Debug($"Characteristic {characteristic.Uuid} notification");
                CharacteristicChanged(this, new CharacteristicChangedEvent(gatt, characteristic, bytes));
            });
        }
        internal void RaiseCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            byte[] bytes = characteristic.GetValue();
            RunOnUiThread(() =>
            {
                Log.Debug($"Characteristic {characteristic.Uuid} read");
                CharacteristicRead(this, new CharacteristicReadEvent(gatt, characteristic, bytes, status));
            });
        }
        internal void RaiseCharacteristicWritten(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            byte[] bytes = characteristic.GetValue();
            RunOnUiThread(() =>
            {
                Log.Debug($"Characteristic {characteristic.Uuid} written with result {status}");
                CharacteristicWritten(this, new CharacteristicWriteEvent(gatt, characteristic, bytes, status));
            });
        }
        internal void RaiseDescriptorWritten(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            RunOnUiThread(() =>
            {
                Log.Debug($"Descriptor of {descriptor.Characteristic.Uuid} written with status {status}");
                DescriptorWritten(this, new DescriptorWriteEvent(gatt, descriptor, status));
            });
        }
        /// <summary>
        /// State changes for connection callbacks happen inside the queued action, in the same
        /// order as the events.
        /// </summary>
        internal void RaiseConnectionStateChanged(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            RunOnUiThread(() =>
            {
                Log.Debug($"Connection changed to {newState} with status {status}");
                ConnectionStateChanged(this, new ConnectionStateEvent(gatt, status, newState));
                switch (newState)
                {
                    case ProfileState.Connected:
                        // On every new connection the PHY is set to 1M in both directions and the
                        // ATT MTU to the default, until a PHY update or MTU exchange reports
                        // otherwise.
                        SetPhy(new PhySet(BleLibrary.Remote.Phy.Le1MPhyBit, BleLibrary.Remote.Phy.Le1MPhyBit));
                        SetAttMtu(Constants.AttMtuDefault);
                        SetState(State.Connected);
                        break;
                    case ProfileState.Connecting:
                        SetState(State.Connecting);
                        break;
                    case ProfileState.Disconnecting:
                        SetState(State.Disconnecting);
                        break;
                    case ProfileState.Disconnected:
                        // The state is captured before ResetProperties, which always sets
                        // Disconnected. Only a peripheral already in Disconnecting, set by
                        // TaskStarted for a DisconnectTask or by an earlier Disconnecting
                        // callback, is reported as a user request. Any other prior state counts as
                        // a connection drop.
                        var prevState = State;
                        ResetProperties(false);
                        var disconnectReason = prevState == State.Disconnecting ? DisconnectReason.UserRequest : DisconnectReason.ConnectionDrop;
                        RaiseDisconnected(this, new DisconnectedEventArgs(disconnectReason));
                        break;
                }
            });
        }
        /// <summary>
        /// The event is raised whatever the status, so subscribers have to check the status before
        /// using the RSSI value.
        /// </summary>
        internal void RaiseRssiRead(BluetoothGatt gatt, int rssi, GattStatus status)
        {
            RunOnUiThread(() =>
            {
                if (status != GattStatus.Success)
                {
                    Log.Debug($"Reading remote RSSI failed with status {status}");
                }
                else
                {
                    Log.DebugFormat("Reading remote RSSI returned {0}dBm", rssi);
                }
                RssiRead(this, new MtuChangedEvent(gatt, rssi, status));
            });
        }
        /// <summary>
        /// Only logs. No event or state change follows a reliable write.
        /// </summary>
        internal void RaiseReliableWriteCompleted(BluetoothGatt gatt, GattStatus status)
        {
            RunOnUiThread(() =>
            {
                Log.Debug($"Reliable write completed with status {status}");
            });
        }
        internal void RaiseServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            RunOnUiThread(() =>
            {
                Log.Debug($"Service discovery completed with status {status}");
                ServicesDiscovered(this, new ServicesDiscoveredEvent(gatt, status));
            });
        }
        internal void RaiseMtuChanged(BluetoothGatt gatt, int attMtu, GattStatus status)
        {
            RunOnUiThread(() =>
            {
                Log.Debug($"ATT MTU changed to {attMtu} with status {status}");
                // The stored MTU changes only on success. The event is raised either way so that a
                // waiting task can finish with the failure status.
                if (status == GattStatus.Success)
                {
                    SetAttMtu(attMtu);
                }
                MtuChanged(this, new ReadRemoteRssiEvent(gatt, attMtu, status));
            });
        }
        internal void RaisePhyUpdated(BluetoothGatt gatt, ScanSettingsPhy phyTxEnc, ScanSettingsPhy phyRxEnc, GattStatus status)
        {
            RunOnUiThread(() =>
            {
                if (status == GattStatus.Success)
                {
                    // The first argument comes from the RX PHY and the second from the TX PHY. An
                    // unknown PHY value makes GetPhy throw inside the queued action.
                    PhySet newPhy = new PhySet(GetPhy(phyRxEnc), GetPhy(phyTxEnc));
                    Log.Debug($"Connection phy update (TX:{phyTxEnc} RX:{phyRxEnc})");
                    SetPhy(newPhy);
                }
                PhyUpdated(this, new PhyUpdateEvent(gatt, phyTxEnc, phyRxEnc, status));
            });
        }
        #endregion
        /// <summary>
        /// Maps the Android PHY values onto the library's PHY bits. Any value other than 1M, Coded
        /// or 2M throws ArgumentOutOfRangeException.
        /// </summary>
        BleLibrary.Remote.Phy GetPhy(ScanSettingsPhy phy)
        {
            switch (phy)
            {
                case ScanSettingsPhy.Le1m:
                    return BleLibrary.Remote.Phy.Le1MPhyBit;
                case ScanSettingsPhy.LeCoded:
                    return BleLibrary.Remote.Phy.LeCodedPhyBit;
                case ScanSettingsPhy.Le2m:
                    return BleLibrary.Remote.Phy.Le2MPhyBit;
                default:
                    throw new ArgumentOutOfRangeException(nameof(phy), phy, null);
            }
        }
        void BluetoothStateChangedHandler(object sender, BluetoothStateChangedEventArgs eventArgs)
        {
            RunOnUiThread(() =>
            {
                // Reacts only to leaving the On state, for example On to TurningOff. Later
                // transitions such as TurningOff to Off are ignored.
                if (eventArgs.PrevStatus == BluetoothState.On && eventArgs.NewStatus != BluetoothState.On)
                {
                    // A peripheral that was not connected is left as it is, so no Disconnected
                    // event is raised for it.
                    if (IsConnected)
                    {
                        // The disconnect flag is false, because the adapter is already going down.
                        ResetProperties(false);
                        RaiseDisconnected(this, new DisconnectedEventArgs(DisconnectReason.LocalModuleShutdown));
                    }
                }
            });
        }
        /// <summary>
        /// Called by the controller when it starts a task. For a DisconnectTask the state only
        /// changes if the peripheral is not already Disconnected, so disconnecting an idle
        /// peripheral leaves it Disconnected.
        /// </summary>
        void TaskStarted(object sender, TaskStartedEventArgs eventArgs)
        {
            if (eventArgs.Task is ConnectTask)
            {
                SetState(State.Connecting);
            }
            if (eventArgs.Task is DisconnectTask)
            {
                if (State != State.Disconnected)
                {
                    SetState(State.Disconnecting);
                }
            }
            if (eventArgs.Task is DeviceTask deviceTask)
            {
                // Scan suspension registration is made here and undone in TaskCompleted and in
                // Dispose, so the central knows which peripherals currently need scanning paused.
                if (deviceTask.SuspendScan)
                {
                    ((AndroidCentral)Central).RegisterSuspendingPeripheral(this);
                }
            }
        }

        /// <summary>
        /// Called when a task finishes, with its result. The scan suspension is released first,
        /// then the connect outcome is applied, and then discovered services are stored.
        /// </summary>
        void TaskCompleted(object sender, TaskCompletedEventArgs eventArgs)
        {
            if (eventArgs.Task is DeviceTask deviceTask)
            {
                if (deviceTask.SuspendScan)
                {
                    ((AndroidCentral)Central).UnregisterSuspendingPeripheral(this);
                }
            }
            if (eventArgs.Task is ConnectTask)
            {
                if (eventArgs.Result == BleResult.Success)
                {
                    // The state is set to Connected before RaiseConnected, so handlers of the
                    // Connected event already see IsConnected.
                    SetState(State.Connected);
                }
                else if(eventArgs.Result == BleResult.OperationTimeout)
                {
                    // A timed out connection request is cancelled and the peripheral returns to the disconnected state.
                    ResetProperties(true);
                }
                else
                {
                    // Failures other than a timeout clear the peripheral without calling
                    // Disconnect on the GATT handle.
                    ResetProperties(false);
                }
                // Notify the user (application) that the connection setup is completed
                if (eventArgs.Result == BleResult.Success)
                {
                    RaiseConnected(this, new ConnectedEventArgs());
                }
            }
            if (eventArgs.Task is DiscoverServicesTask task)
            {
                if (eventArgs.Result == BleResult.Success)
                {
                    // The stored services are replaced only after a successful discovery. A failed
                    // discovery keeps the previous list.
                    ClearServices();
                    AddServices(task.Services);
                }
            }
        }

        #endregion
    }
}
