using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.Remote;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using NotificationReceivedEventArgs = Talralor.BleLibrary.Service.NotificationReceivedEventArgs;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BlueGiga.Service
{
    /// <summary>
    /// A primary service found by ServiceDiscovery: its UUID and the handle range its
    /// characteristics and descriptors are searched in.
    /// </summary>
    internal sealed class BlueGigaService : IService
    {
        private readonly List<ICharacteristic> characteristics = new List<ICharacteristic>();

        internal BlueGigaService(Uuid uuid, ushort serviceStartHandle, ushort serviceEndHandle)
        {
            Uuid = uuid;
            ServiceStartHandle = serviceStartHandle;
            ServiceEndHandle = serviceEndHandle;
            Log = LogManager.GetLogger($"Talralor.BleLibrary.BlueGiga.Service.Service [{uuid}]");
        }

        public Uuid Uuid { get; private set; }

        internal ushort ServiceStartHandle { get; private set; }

        internal ushort ServiceEndHandle { get; private set; }

        public IEnumerable<ICharacteristic> Characteristics => characteristics;

        public ILog Log { get; private set; }

        internal void AddCharacteristic(ICharacteristic characteristic)
        {
            characteristics.Add(characteristic);
        }

        public ICharacteristic GetCharacteristic(string uuid)
        {
            try
            {
                return GetCharacteristic(new Uuid(uuid));
            }
            catch (Exception)
            {
            }
            return null;
        }

        public ICharacteristic GetCharacteristic(Uuid uuid)
        {
            return characteristics.FirstOrDefault(characteristic => characteristic.Uuid == uuid);
        }

        public override string ToString()
        {
            return $"UUID:{Uuid}";
        }

        public void Dispose()
        {
            foreach (ICharacteristic c in characteristics)
            {
                c.Dispose();
            }
        }
    }

    /// <summary>
    /// A characteristic of a BlueGiga peripheral: reads, writes and CCCD changes run as GATT
    /// tasks on the peripheral's task controller; notifications and indications arrive as ATT
    /// client attribute values for the value handle.
    /// </summary>
    internal sealed class BlueGigaCharacteristic : ICharacteristic
    {
        private byte[] value;
        private bool notifying;
        private bool indicating;
        private bool subscribed;

        internal BlueGigaCharacteristic(Peripheral peripheral, CharacteristicProperties properties, ushort handle, Uuid uuid)
        {
            TypedPeripheral = peripheral;
            Property = properties;
            Handle = handle;
            Uuid = uuid;
            Descriptors = new Dictionary<DescriptorType, IDescriptor>();
            Log = LogManager.GetLogger($"Talralor.BleLibrary.BlueGiga.Service.Characteristic [{uuid}]");
        }

        internal Peripheral TypedPeripheral { get; private set; }

        /// <summary>
        /// Handle of the characteristic value.
        /// </summary>
        internal ushort Handle { get; private set; }

        /// <summary>
        /// Handle of the Client Characteristic Configuration descriptor (0 when there is none).
        /// </summary>
        internal ushort CccdHandle { get; set; }

        public Uuid Uuid { get; private set; }

        public byte[] Value => value;

        public CharacteristicPermissions Permission => 0;

        public CharacteristicProperties Property { get; private set; }

        public Dictionary<DescriptorType, IDescriptor> Descriptors { get; private set; }

        public IPeripheral Peripheral => TypedPeripheral;

        public ILog Log { get; private set; }

        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived = delegate { };

        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived = delegate { };

        public byte[] ReadData(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfNotConnected("Read from peripheral failed, not connected");
            if ((Property & CharacteristicProperties.Read) == 0)
            {
                throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Read from peripheral failed, not supported by characteristic");
            }
            GattReadTask task = new GattReadTask(TypedPeripheral.Adapter, TypedPeripheral, Handle);
            TypedPeripheral.TaskController.Run(task, timeout, cancellationToken);
            value = task.ReadValue;
            Log.Info($"Characteristic read (Uuid:{Uuid.ToStringUpper()} Data:{TextConverter.GetText(value)})");
            return value;
        }

        public void WriteData(byte[] data, WriteType writeType = WriteType.Default, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfNotConnected("Write to peripheral failed, not connected");
            if (writeType == WriteType.Default)
            {
                writeType = (Property & CharacteristicProperties.Write) != 0 ? WriteType.Response : WriteType.NoResponse;
            }
            if (!(writeType == WriteType.Response && (Property & CharacteristicProperties.Write) != 0) && !(writeType == WriteType.NoResponse && (Property & CharacteristicProperties.WriteWithoutResponse) != 0))
            {
                throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Write to peripheral failed, not supported by characteristic");
            }
            if (writeType == WriteType.NoResponse && data.Length > Peripheral.MaxWriteLength)
            {
                throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Max write length exceeded for write commands");
            }
            // Write commands go out as they are; a write request longer than one packet becomes a
            // queued (prepared) write.
            RemoteMode mode = writeType == WriteType.NoResponse ? RemoteMode.Primary : data.Length > Peripheral.MaxWriteLength ? RemoteMode.Tertiary : RemoteMode.Secondary;
            TypedPeripheral.TaskController.Run(new GattWriteTask(TypedPeripheral.Adapter, TypedPeripheral, Handle, data, mode), timeout, cancellationToken);
            Log.Info($"Characteristic write (Uuid:{Uuid.ToStringUpper()} Data:{TextConverter.GetText(data)})");
        }

        public void ChangeNotification(bool enable, int timeout = Constants.ChangeNotificationTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfNotConnected("Change of notification failed, not connected");
            if ((Property & (CharacteristicProperties.Notify | CharacteristicProperties.NotifyEncryptionRequired)) == 0 || CccdHandle == 0)
            {
                throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Change of notification failed, not supported by characteristic");
            }
            notifying = enable;
            UpdateSubscription();
            TypedPeripheral.TaskController.Run(new ChangeNotification(TypedPeripheral.Adapter, TypedPeripheral, CccdHandle, CccdValue()), timeout, cancellationToken);
            Log.Info($"Notification {(enable ? "enabled" : "disabled")} (Uuid:{Uuid.ToStringUpper()})");
        }

        public void ChangeIndication(bool enable, int timeout = Constants.ChangeIndicationTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfNotConnected("Change of indication failed, not connected");
            if ((Property & (CharacteristicProperties.Indicate | CharacteristicProperties.IndicateEncryptionRequired)) == 0 || CccdHandle == 0)
            {
                throw ExceptionHelper.ResultToException(BleResult.NotSupported, "Change of indication failed, not supported by characteristic");
            }
            indicating = enable;
            UpdateSubscription();
            TypedPeripheral.TaskController.Run(new ChangeIndication(TypedPeripheral.Adapter, TypedPeripheral, CccdHandle, CccdValue()), timeout, cancellationToken);
            Log.Info($"Indication {(enable ? "enabled" : "disabled")} (Uuid:{Uuid.ToStringUpper()})");
        }

        public Task<byte[]> ReadDataAsync(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ReadData(timeout, cancellationToken), cancellationToken);
        }

        public Task WriteDataAsync(byte[] data, WriteType writeType = WriteType.Default, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => WriteData(data, writeType, timeout, cancellationToken), cancellationToken);
        }

        public Task ChangeNotificationAsync(bool enable, int timeout = Constants.ChangeNotificationTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ChangeNotification(enable, timeout, cancellationToken), cancellationToken);
        }

        public Task ChangeIndicationAsync(bool enable, int timeout = Constants.ChangeIndicationTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ChangeIndication(enable, timeout, cancellationToken), cancellationToken);
        }

        // CCCD bit 0 enables notifications, bit 1 indications.
        private byte[] CccdValue()
        {
            return new byte[] { (byte)((notifying ? 1 : 0) | (indicating ? 2 : 0)), 0x00 };
        }

        private void UpdateSubscription()
        {
            lock (this)
            {
                bool wanted = notifying || indicating;
                if (wanted == subscribed)
                {
                    return;
                }
                subscribed = wanted;
                if (wanted)
                {
                    TypedPeripheral.Adapter.BGAPIHostInternal.AttributeValue += OnAttributeValue;
                }
                else
                {
                    TypedPeripheral.Adapter.BGAPIHostInternal.AttributeValue -= OnAttributeValue;
                }
            }
        }

        // Attribute value event: type 1 is a notification, type 2 an indication.
        private void OnAttributeValue(object sender, AttributeIndicationEvent e)
        {
            if (e.Connection != TypedPeripheral.ConnectionHandle || e.Handle != Handle)
            {
                return;
            }
            if (e.Type == 1 && notifying)
            {
                value = e.Value;
                Peripheral.Central.Adapter.TriggerEvent(NotificationReceived, this, new NotificationReceivedEventArgs(e.Value));
            }
            else if (e.Type == 2 && indicating)
            {
                value = e.Value;
                Peripheral.Central.Adapter.TriggerEvent(IndicationReceived, this, new IndicationReceivedEventArgs(e.Value));
            }
        }

        private void ThrowIfNotConnected(string message)
        {
            if (!Peripheral.IsConnected)
            {
                Log.Warn(message);
                throw ExceptionHelper.ResultToException(BleResult.NotConnected, message);
            }
        }

        public override string ToString()
        {
            return $"UUID:{Uuid} Handle:0x{Handle:X4}";
        }

        public void Dispose()
        {
            if (subscribed)
            {
                TypedPeripheral.Adapter.BGAPIHostInternal.AttributeValue -= OnAttributeValue;
                subscribed = false;
            }
            foreach (IDescriptor descriptor in Descriptors.Values)
            {
                descriptor.Dispose();
            }
        }
    }

    /// <summary>
    /// A descriptor found by ServiceDiscovery; read and written through the GATT tasks on its
    /// handle.
    /// </summary>
    internal sealed class BlueGigaDescriptor : IDescriptor
    {
        private byte[] value;

        internal BlueGigaDescriptor(BlueGigaCharacteristic characteristic, DescriptorType type, ushort handle)
        {
            TypedCharacteristic = characteristic;
            Type = type;
            Handle = handle;
            Log = characteristic.Log;
        }

        internal BlueGigaCharacteristic TypedCharacteristic { get; private set; }

        internal ushort Handle { get; private set; }

        public DescriptorType Type { get; private set; }

        public byte[] Value => value;

        public ICharacteristic Characteristic => TypedCharacteristic;

        public ILog Log { get; private set; }

        public byte[] ReadData(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            Peripheral peripheral = TypedCharacteristic.TypedPeripheral;
            GattReadTask task = new GattReadTask(peripheral.Adapter, peripheral, Handle);
            peripheral.TaskController.Run(task, timeout, cancellationToken);
            value = task.ReadValue;
            return value;
        }

        public void WriteData(byte[] data, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            Peripheral peripheral = TypedCharacteristic.TypedPeripheral;
            peripheral.TaskController.Run(new GattWriteTask(peripheral.Adapter, peripheral, Handle, data, RemoteMode.Secondary), timeout, cancellationToken);
        }

        public Task<byte[]> ReadDataAsync(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ReadData(timeout, cancellationToken), cancellationToken);
        }

        public Task WriteDataAsync(byte[] data, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => WriteData(data, timeout, cancellationToken), cancellationToken);
        }

        public override string ToString()
        {
            return $"{Type} Handle:0x{Handle:X4}";
        }

        public void Dispose()
        {
        }
    }
}
