using System;
using Android.Bluetooth;
using Android.Bluetooth.LE;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Holds the data of a completed characteristic read on a device.
    /// </summary>
    internal sealed class CharacteristicReadEvent
    {
        /// <summary>
        /// Each property has a private setter and is assigned only in the constructor, so an
        /// instance does not change after it is created.
        /// </summary>
        public BluetoothGatt Gatt { get; private set; }
        public BluetoothGattCharacteristic Characteristic { get; private set; }
        public byte[] Value { get; private set; }
        public GattStatus Status { get; private set; }

        /// <summary>
        /// The constructor is internal, so instances are created only within this assembly.
        /// </summary>
        internal CharacteristicReadEvent(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value, GattStatus status)
        {
            Gatt = gatt;
            Characteristic = characteristic;
            // The array reference is stored as passed, so a later change to that array by its
            // holder shows through this property.
            Value = value;
            Status = status;
        }
    }

    /// <summary>
    /// Holds the data of a completed characteristic write to a device.
    /// </summary>
    internal sealed class CharacteristicWriteEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        public BluetoothGattCharacteristic Characteristic { get; private set; }
        public byte[] Value { get; private set; }
        public GattStatus Status { get; private set; }

        internal CharacteristicWriteEvent(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value, GattStatus status)
        {
            Gatt = gatt;
            Characteristic = characteristic;
            // Status tells whether the write succeeded; Value is kept whatever the status, so
            // check Status before relying on it.
            Value = value;
            Status = status;
        }
    }

    /// <summary>
    /// Holds the data of a characteristic that has changed on a device.
    /// </summary>
    internal sealed class CharacteristicChangedEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        public BluetoothGattCharacteristic Characteristic { get; private set; }
        public byte[] Value { get; private set; }

        /// <summary>
        /// There is no status here because the change callback carries none; the event reports a
        /// value the device sent.
        /// </summary>
        internal CharacteristicChangedEvent(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value)
        {
            Gatt = gatt;
            Characteristic = characteristic;
            Value = value;
        }
    }

    /// <summary>
    /// Holds the data of a descriptor that has been written.
    /// </summary>
    internal sealed class DescriptorWriteEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        public BluetoothGattDescriptor Descriptor { get; private set; }
        public GattStatus Status { get; private set; }

        /// <summary>
        /// The parameter name differs from the property it fills; the descriptor is stored under
        /// Descriptor.
        /// </summary>
        internal DescriptorWriteEvent(BluetoothGatt gatt, BluetoothGattDescriptor bluetoothGattDescriptor, GattStatus status)
        {
            Gatt = gatt;
            Descriptor = bluetoothGattDescriptor;
            Status = status;
        }
    }

    /// <summary>
    /// Holds the data of a changed connection state.
    /// </summary>
    internal sealed class ConnectionStateEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        public GattStatus Status { get; private set; }
        /// <summary>
        /// State is the new state of the connection, while Status is the result of the operation
        /// that led to it; both are needed to tell a normal disconnect from a failed one.
        /// </summary>
        public ProfileState State { get; private set; }

        internal ConnectionStateEvent(BluetoothGatt gatt, GattStatus status, ProfileState state)
        {
            Gatt = gatt;
            Status = status;
            State = state;
        }
    }

    /// <summary>
    /// Holds the data of a read of the remote RSSI of the connection.
    /// </summary>
    internal sealed class ReadRemoteRssiEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        /// <summary>
        /// The value is kept exactly as reported, with no range check or unit conversion.
        /// </summary>
        public Int32 Rssi { get; private set; }
        public GattStatus Status { get; private set; }

        internal ReadRemoteRssiEvent(BluetoothGatt gatt, Int32 rssi, GattStatus status)
        {
            Gatt = gatt;
            Rssi = rssi;
            Status = status;
        }
    }

    /// <summary>
    /// Holds the data of a read or updated PHY of the connection.
    /// </summary>
    internal sealed class PhyUpdateEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        /// <summary>
        /// The PHY values use the scan settings enumeration type, so transmit and receive PHY are
        /// compared against its members.
        /// </summary>
        public ScanSettingsPhy TxPhy { get; private set; }
        public ScanSettingsPhy RxPhy { get; private set; }
        public GattStatus Status { get; private set; }

        internal PhyUpdateEvent(BluetoothGatt gatt, ScanSettingsPhy txPhy, ScanSettingsPhy rxPhy, GattStatus status)
        {
            Gatt = gatt;
            TxPhy = txPhy;
            RxPhy = rxPhy;
            Status = status;
        }
    }

    /// <summary>
    /// Holds the data of the discovered services of a connection.
    /// </summary>
    internal sealed class ServicesDiscoveredEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        public GattStatus Status { get; private set; }

        /// <summary>
        /// Only the gatt object and status are kept; the discovered services are read from the gatt
        /// object itself.
        /// </summary>
        internal ServicesDiscoveredEvent(BluetoothGatt gatt, GattStatus status)
        {
            Gatt = gatt;
            Status = status;
        }
    }

    /// <summary>
    /// Holds the data of a changed MTU of a connection.
    /// </summary>
    internal sealed class MtuChangedEvent
    {
        public BluetoothGatt Gatt { get; private set; }
        /// <summary>
        /// The size is stored as reported even when Status is not a success.
        /// </summary>
        public int Mtu { get; private set; }
        public GattStatus Status { get; private set; }

        internal MtuChangedEvent(BluetoothGatt gatt, int mtu, GattStatus status)
        {
            Gatt = gatt;
            Mtu = mtu;
            Status = status;
        }
    }
}
