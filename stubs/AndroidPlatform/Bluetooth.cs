// Stand-in for Android.Bluetooth: only the types and members the Android back end (002) calls.
// The adapter reaches one simulated remote peripheral (AndroidPlatform.VirtualPeripheral); a
// BluetoothGatt connects to it, discovers its GATT table, reads, writes and receives its
// notifications and indications. As on the platform, every BluetoothGattCallback method and every
// broadcast runs on the platform's callback thread, never on the caller's.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Bluetooth.LE;
using Android.Content;
using AndroidPlatform;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        InsufficientAuthentication = 5,
        RequestNotSupported = 6,
        InvalidOffset = 7,
        InvalidAttributeLength = 13,
        InsufficientEncryption = 15,
        Failure = 257
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public enum GattConnectionPriority
    {
        Balanced = 0,
        High = 1,
        LowPower = 2
    }

    /// <summary>PHY preference masks as setPreferredPhy takes them (bit 0: 1M, bit 1: 2M, bit 2: Coded).</summary>
    public enum BluetoothPhy
    {
        Le1m = 1,
        Le2m = 2,
        LeCoded = 3
    }

    public enum BluetoothPhyOption
    {
        NoPreferred = 0
    }

    public enum BluetoothDeviceType
    {
        Unknown = 0,
        Le = 2
    }

    [Flags]
    public enum GattProperty
    {
        Read = 0x02,
        WriteNoResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20
    }

    [Flags]
    public enum GattPermission
    {
        Read = 0x01,
        ReadEncrypted = 0x02,
        Write = 0x10,
        WriteEncrypted = 0x20
    }

    /// <summary>The platform's callback thread: runs posted work one item at a time, in order.</summary>
    internal sealed class CallbackThread
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        internal CallbackThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Exception on the Bluetooth callback thread: " + ex);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "Binder:Bluetooth";
            thread.Start();
        }

        internal void Post(Action action) => queue.Add(action);
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager(Context context)
        {
            Adapter = new BluetoothAdapter(context);
        }

        public BluetoothAdapter Adapter { get; }
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private readonly Context context;
        private readonly List<BluetoothGatt> gatts = new List<BluetoothGatt>();
        private readonly HashSet<string> seenAddresses = new HashSet<string>();
        private readonly BluetoothLeScanner scanner;

        internal BluetoothAdapter(Context context)
        {
            this.context = context;
            Callbacks = new CallbackThread();
            scanner = new BluetoothLeScanner(this);
        }

        public static BluetoothAdapter DefaultAdapter => ((BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService)).Adapter;

        public State State { get; private set; } = State.On;

        public bool IsEnabled => State == State.On;

        /// <summary>Null while the adapter is not on, as on the platform.</summary>
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;

        internal CallbackThread Callbacks { get; }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Regex.IsMatch(address, "^[0-9A-F]{2}(:[0-9A-F]{2}){5}$"))
                throw new ArgumentException(address + " is not a valid Bluetooth address");
            return new BluetoothDevice(this, address);
        }

        /// <summary>Turns the radio on; the state changes follow on the callback thread.</summary>
        public bool Enable()
        {
            Callbacks.Post(() =>
            {
                if (State != State.Off)
                    return;
                ChangeState(State.TurningOn);
                ChangeState(State.On);
            });
            return true;
        }

        /// <summary>Turns the radio off: scans stop and every connection drops.</summary>
        public bool Disable()
        {
            Callbacks.Post(() =>
            {
                if (State != State.On)
                    return;
                ChangeState(State.TurningOff);
                scanner.StopAll();
                foreach (var gatt in Gatts())
                    gatt.Drop();
                ChangeState(State.Off);
            });
            return true;
        }

        private void ChangeState(State state)
        {
            State = state;
            context.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)state));
        }

        internal bool IsCached(string address)
        {
            lock (seenAddresses)
                return seenAddresses.Contains(address);
        }

        internal void Cache(string address)
        {
            lock (seenAddresses)
                seenAddresses.Add(address);
        }

        internal void Register(BluetoothGatt gatt)
        {
            lock (gatts)
                gatts.Add(gatt);
        }

        internal void Unregister(BluetoothGatt gatt)
        {
            lock (gatts)
                gatts.Remove(gatt);
        }

        internal List<BluetoothGatt> Gatts()
        {
            lock (gatts)
                return new List<BluetoothGatt>(gatts);
        }

        /// <summary>The peripheral answering at this address while the radio is on, or null.</summary>
        internal VirtualPeripheral Reach(string address)
        {
            var peripheral = VirtualPeripheral.Default;
            return IsEnabled && peripheral.Address == address ? peripheral : null;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private readonly BluetoothAdapter adapter;

        internal BluetoothDevice(BluetoothAdapter adapter, string address)
        {
            this.adapter = adapter;
            Address = address;
        }

        public string Address { get; }

        /// <summary>Unknown until a scan has seen the device.</summary>
        public BluetoothDeviceType Type => adapter.IsCached(Address) ? BluetoothDeviceType.Le : BluetoothDeviceType.Unknown;

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            if (!adapter.IsEnabled)
                return null;
            var gatt = new BluetoothGatt(adapter, this, callback, autoConnect);
            adapter.Register(gatt);
            gatt.Connect();
            return gatt;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status) { }
        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
        public virtual void OnPhyUpdate(BluetoothGatt gatt, ScanSettingsPhy txPhy, ScanSettingsPhy rxPhy, GattStatus status) { }
    }

    /// <summary>
    /// A GATT client connection to the device. Requests return at once (false when refused); their
    /// results arrive through the callback on the callback thread.
    /// </summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        private const GattStatus GattError = (GattStatus)133;

        private readonly BluetoothAdapter adapter;
        private readonly BluetoothDevice device;
        private readonly BluetoothGattCallback callback;
        private readonly bool autoConnect;
        private readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
        private readonly HashSet<BluetoothGattCharacteristic> registered = new HashSet<BluetoothGattCharacteristic>();
        private readonly object sync = new object();
        private VirtualPeripheral peer;
        private bool closed;
        private ScanSettingsPhy txPhy = ScanSettingsPhy.Le1m;
        private ScanSettingsPhy rxPhy = ScanSettingsPhy.Le1m;

        internal BluetoothGatt(BluetoothAdapter adapter, BluetoothDevice device, BluetoothGattCallback callback, bool autoConnect)
        {
            this.adapter = adapter;
            this.device = device;
            this.callback = callback;
            this.autoConnect = autoConnect;
        }

        public IList<BluetoothGattService> Services
        {
            get
            {
                lock (sync)
                    return new List<BluetoothGattService>(services);
            }
        }

        private bool IsConnected
        {
            get
            {
                lock (sync)
                    return peer != null && !closed;
            }
        }

        private void Post(Action<BluetoothGattCallback> action)
        {
            adapter.Callbacks.Post(() =>
            {
                if (!closed)
                    action(callback);
            });
        }

        /// <summary>
        /// Connects, or reconnects after a disconnect. A device out of reach fails at once with the
        /// platform's GATT error (133) unless autoConnect waits for it.
        /// </summary>
        public bool Connect()
        {
            if (closed)
                return false;
            adapter.Callbacks.Post(() =>
            {
                if (closed || peer != null)
                    return;
                var target = adapter.Reach(device.Address);
                if (target == null)
                {
                    if (!autoConnect)
                        callback.OnConnectionStateChange(this, GattError, ProfileState.Disconnected);
                    return;
                }
                lock (sync)
                {
                    peer = target;
                    txPhy = rxPhy = ScanSettingsPhy.Le1m;
                }
                target.Attach(this);
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            });
            return true;
        }

        public void Disconnect()
        {
            adapter.Callbacks.Post(() =>
            {
                if (peer == null)
                    return;
                Drop();
            });
        }

        /// <summary>Ends the connection (disconnect or radio off) and reports it.</summary>
        internal void Drop()
        {
            VirtualPeripheral target;
            lock (sync)
            {
                target = peer;
                peer = null;
                registered.Clear();
            }
            if (target == null)
                return;
            target.Detach(this);
            if (!closed)
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
        }

        /// <summary>Releases the client: no callback follows, a connection ends silently.</summary>
        public void Close()
        {
            closed = true;
            lock (sync)
            {
                peer?.Detach(this);
                peer = null;
            }
            adapter.Unregister(this);
        }

        public bool DiscoverServices()
        {
            if (!IsConnected)
                return false;
            Post(cb =>
            {
                var target = peer;
                if (target == null)
                    return;
                lock (sync)
                {
                    services.Clear();
                    int instance = 0;
                    foreach (var remote in target.Services)
                    {
                        var service = new BluetoothGattService(remote.Uuid, ++instance);
                        foreach (var characteristic in remote.Characteristics)
                            service.Add(new BluetoothGattCharacteristic(service, characteristic, ++instance));
                        services.Add(service);
                    }
                }
                cb.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        /// <summary>Hidden platform method (reached through JNI): drops the cached GATT table.</summary>
        private bool refresh()
        {
            lock (sync)
                services.Clear();
            return true;
        }

        private BluetoothGattCharacteristic Own(BluetoothGattCharacteristic characteristic)
        {
            lock (sync)
                return services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Service == characteristic.Service && c.InstanceId == characteristic.InstanceId);
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var own = characteristic == null ? null : Own(characteristic);
            if (!IsConnected || own == null || (own.Properties & GattProperty.Read) == 0)
                return false;
            Post(cb =>
            {
                byte[] value = null;
                var status = peer?.Read(own.Remote, out value) ?? GattError;
                if (status == GattStatus.Success)
                    own.Store(value);
                cb.OnCharacteristicRead(this, own, status);
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var own = characteristic == null ? null : Own(characteristic);
            var value = characteristic?.GetValue();
            if (!IsConnected || own == null || value == null || (own.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0)
                return false;
            value = (byte[])value.Clone();
            Post(cb =>
            {
                var status = peer?.Write(own.Remote, value) ?? GattError;
                cb.OnCharacteristicWrite(this, own, status);
            });
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            var own = characteristic == null ? null : Own(characteristic);
            if (!IsConnected || own == null)
                return false;
            lock (sync)
            {
                if (enable)
                    registered.Add(own);
                else
                    registered.Remove(own);
            }
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var value = descriptor?.GetValue();
            if (!IsConnected || value == null)
                return false;
            value = (byte[])value.Clone();
            Post(cb =>
            {
                var status = peer?.WriteDescriptor(this, descriptor.Characteristic.Remote, descriptor.Uuid, value) ?? GattError;
                cb.OnDescriptorWrite(this, descriptor, status);
            });
            return true;
        }

        public bool ReadRemoteRssi()
        {
            if (!IsConnected)
                return false;
            Post(cb => cb.OnReadRemoteRssi(this, peer?.Rssi ?? 0, peer != null ? GattStatus.Success : GattError));
            return true;
        }

        /// <summary>The exchanged MTU is the smaller of both sides' receive MTUs, at least 23.</summary>
        public bool RequestMtu(int mtu)
        {
            if (!IsConnected || mtu < 23 || mtu > 517)
                return false;
            Post(cb =>
            {
                var target = peer;
                cb.OnMtuChanged(this, target == null ? 23 : Math.Min(mtu, target.MaxMtu), target != null ? GattStatus.Success : GattError);
            });
            return true;
        }

        public bool RequestConnectionPriority(GattConnectionPriority connectionPriority)
        {
            return IsConnected;
        }

        /// <summary>
        /// Each direction takes the fastest PHY of the preference mask that the peripheral
        /// supports, else stays on LE 1M.
        /// </summary>
        public void SetPreferredPhy(BluetoothPhy txPhyMask, BluetoothPhy rxPhyMask, BluetoothPhyOption phyOptions)
        {
            if (!IsConnected)
                return;
            Post(cb =>
            {
                var target = peer;
                if (target == null)
                    return;
                lock (sync)
                {
                    txPhy = target.Choose((int)txPhyMask);
                    rxPhy = target.Choose((int)rxPhyMask);
                }
                cb.OnPhyUpdate(this, txPhy, rxPhy, GattStatus.Success);
            });
        }

        /// <summary>A value the peripheral sends (notification or indication) for one of its characteristics.</summary>
        internal void Deliver(VirtualPeripheral.Characteristic remote, byte[] value)
        {
            BluetoothGattCharacteristic own;
            lock (sync)
                own = registered.FirstOrDefault(c => c.Remote == remote);
            if (own == null)
                return;
            Post(cb =>
            {
                own.Store(value);
                cb.OnCharacteristicChanged(this, own);
            });
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        private readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();

        internal BluetoothGattService(UUID uuid, int instanceId)
        {
            Uuid = uuid;
            InstanceId = instanceId;
        }

        public UUID Uuid { get; }

        public int InstanceId { get; }

        public IList<BluetoothGattCharacteristic> Characteristics => characteristics.AsReadOnly();

        internal void Add(BluetoothGattCharacteristic characteristic) => characteristics.Add(characteristic);
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private readonly List<BluetoothGattDescriptor> descriptors = new List<BluetoothGattDescriptor>();
        private readonly BluetoothGattService service;
        private readonly int instanceId;
        private GattWriteType writeType;
        private byte[] value;

        public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
        {
            Uuid = uuid;
            Properties = properties;
            Permissions = permissions;
            writeType = (properties & GattProperty.WriteNoResponse) != 0 ? GattWriteType.NoResponse : GattWriteType.Default;
        }

        /// <summary>A characteristic found by service discovery (client permissions are unknown, so 0).</summary>
        internal BluetoothGattCharacteristic(BluetoothGattService service, VirtualPeripheral.Characteristic remote, int instanceId)
            : this(remote.Uuid, remote.Properties, 0)
        {
            this.service = service;
            this.instanceId = instanceId;
            Remote = remote;
            if ((remote.Properties & (GattProperty.Notify | GattProperty.Indicate)) != 0)
                descriptors.Add(new BluetoothGattDescriptor(this, VirtualPeripheral.ClientCharacteristicConfiguration));
        }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public GattPermission Permissions { get; }

        public virtual BluetoothGattService Service => service;

        public virtual int InstanceId => instanceId;

        public virtual GattWriteType WriteType
        {
            get => writeType;
            set => writeType = value;
        }

        internal VirtualPeripheral.Characteristic Remote { get; }

        public virtual byte[] GetValue() => value;

        public virtual bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }

        internal void Store(byte[] received) => value = received;

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly IList<byte> EnableNotificationValue = Array.AsReadOnly(new byte[] { 0x01, 0x00 });
        public static readonly IList<byte> EnableIndicationValue = Array.AsReadOnly(new byte[] { 0x02, 0x00 });
        public static readonly IList<byte> DisableNotificationValue = Array.AsReadOnly(new byte[] { 0x00, 0x00 });

        private byte[] value;

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic, UUID uuid)
        {
            Characteristic = characteristic;
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic Characteristic { get; }

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }
    }
}
