using System.Linq;
using Android.Bluetooth;
using Android.Bluetooth.LE;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Forwards all native bluetooth GATT callbacks to the peripheral that owns the connection.
    /// </summary>
    internal sealed class GattCallbackForwarder : BluetoothGattCallback
    {
        /// <summary>
        /// The peripheral is fixed when the forwarder is built, so one forwarder serves exactly one
        /// peripheral for its whole life.
        /// </summary>
        private readonly AndroidPeripheral _peripheral;

        /// <summary>
        /// The peripheral is stored without a null check; a null value fails only when the first
        /// callback arrives.
        /// </summary>
        public GattCallbackForwarder(AndroidPeripheral peripheral)
        {
            _peripheral = peripheral;
        }

        /// <summary>
        /// Callback indicating that a characteristic has changed on a remote device.
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="characteristic">The characterstic that has changed.</param>
        public override void OnCharacteristicChanged(BluetoothGatt service, BluetoothGattCharacteristic characteristic)
        {
            // This override takes only the gatt object and characteristic, so the peripheral must
            // take the changed value from the characteristic itself.
            _peripheral.RaiseCharacteristicChanged(service, characteristic);
        }

        /// <summary>
        /// Callback reporting the result of a characteristic read operation.
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="characteristic">The characterstic that was read.</param>
        /// <param name="status">The status of the read operation.
        /// A status of <seealso cref="GattStatus.Success"/> indicates a succesful read operation.</param>
        public override void OnCharacteristicRead(BluetoothGatt service, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            // The status is passed on without checking it, so the peripheral handles failed reads
            // as well as successful ones.
            _peripheral.RaiseCharacteristicRead(service, characteristic, status);
        }

        /// <summary>
        /// Callback reporting the result of a characteristic write operation.
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="characteristic">The characterstic that was written.</param>
        /// <param name="status">The status of the write operation.
        /// A status of <seealso cref="GattStatus.Success"/> indicates a succesful write operation.</param>
        public override void OnCharacteristicWrite(BluetoothGatt service, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            // Every write completion is forwarded, including failures; the peripheral decides what
            // a non-success status means.
            _peripheral.RaiseCharacteristicWritten(service, characteristic, status);
        }

        /// <summary>
        /// Callback indicating that descritor write has completed
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="bluetoothGattDescriptor">The gatt descriptor.</param>
        /// <param name="status">The status of the write. </param>
        public override void OnDescriptorWrite(BluetoothGatt service, BluetoothGattDescriptor bluetoothGattDescriptor, GattStatus status)
        {
            _peripheral.RaiseDescriptorWritten(service, bluetoothGattDescriptor, status);
        }

        /// <summary>
        /// Callback indicating when GATT client has connected/disconnected to/from a remote
        /// GATT server.
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="status">The status of the state change.</param>
        /// <param name="newState">The new state of the gatt connection.</param>
        public override void OnConnectionStateChange(BluetoothGatt service, GattStatus status, ProfileState newState)
        {
            // Connect and disconnect both arrive here; telling them apart is left to the
            // peripheral through the status and new state.
            _peripheral.RaiseConnectionStateChanged(service, status, newState);
        }

        /// <summary>
        /// Callback indicating the RSSI level for a connection. 
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="rssi">The rssi level of the connection.</param>
        /// <param name="status">The status when retrieving the rssi.</param>
        public override void OnReadRemoteRssi(BluetoothGatt service, int rssi, GattStatus status)
        {
            // The signal strength is forwarded unchanged together with its status, so a failed
            // read still reaches the peripheral.
            _peripheral.RaiseRssiRead(service, rssi, status);
        }

        /// <summary>
        /// Callback indicating the result of a reliable write operation.
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="status">The status of the reliable write operation.</param>
        public override void OnReliableWriteCompleted(BluetoothGatt service, GattStatus status)
        {
            // No event record exists for this callback, so only the gatt object and status are
            // passed on.
            _peripheral.RaiseReliableWriteCompleted(service, status);
        }

        /// <summary>
        /// Callback invoked when the list of remote services, characteristics and descriptors 
        /// for the remote device have been updated.
        /// </summary>
        /// <param name="service">The service gatt object.</param>
        /// <param name="status">The status of the operation.</param>
        public override void OnServicesDiscovered(BluetoothGatt service, GattStatus status)
        {
            // Nothing is filtered here; the peripheral receives the discovery result whether it
            // succeeded or not.
            _peripheral.RaiseServicesDiscovered(service, status);
        }

        /// <summary>
        /// Callback invoked when the MTU for a given connection changes.
        /// </summary>
        /// <param name="service">The bluetooth gatt object</param>
        /// <param name="mtu">Currently used MTU size.</param>
        /// <param name="status">The status of the MTU change operation.</param>
        public override void OnMtuChanged(BluetoothGatt service, int mtu, GattStatus status)
        {
            // The reported size is forwarded as given, even when the change failed.
            _peripheral.RaiseMtuChanged(service, mtu, status);
        }

        /// <summary>
        /// Callback invoked when the PHY used by the connection has been updated.
        /// </summary>
        /// <param name="service">The bluetooth gatt object</param>
        /// <param name="txPhy">The currently used PHY for transmitting packets.</param>
        /// <param name="rxPhy">The currently used PHY for receiving packets.</param>
        /// <param name="status">The status of the PHY update operation.</param>
        public override void OnPhyUpdate(BluetoothGatt service, ScanSettingsPhy txPhy, ScanSettingsPhy rxPhy, GattStatus status)
        {
            // Transmit and receive PHY are passed on separately, since the two directions can
            // differ.
            _peripheral.RaisePhyUpdated(service, txPhy, rxPhy, status);
        }
    }
}
