/*
 * Wraps an Android GATT characteristic so that its service, instance id and write type are read
 * from and written to the wrapped object, while its value is held in a separate byte array given
 * at construction and replaced through SetValue.
 */
using Android.Bluetooth;

namespace Talralor.BleLibrary.Android.Remote
{ 
	internal sealed class CharacteristicWrapper : BluetoothGattCharacteristic
	{
		#region System methods
		public override BluetoothGattService Service { get { return original.Service; } }

		public override int InstanceId { get { return original.InstanceId; } }

		public override byte[] GetValue()
		{
			return data;
		}

		/// <summary>
		/// Always reports success and only stores the array reference, so the wrapped
		/// characteristic's own value is never touched.
		/// </summary>
		public override bool SetValue(byte[] value)
		{
			data = value;
			return true;
		}

		public override GattWriteType WriteType { get { return original.WriteType; } set { original.WriteType = value; } }
		#endregion
		
		#region Fields
		private BluetoothGattCharacteristic original;
		private byte[] data;
		#endregion
		
		#region Constructor
		public CharacteristicWrapper(BluetoothGattCharacteristic characteristic, byte[] value)
			: base(characteristic.Uuid, characteristic.Properties, characteristic.Permissions)
		{
			original = characteristic;
			data = value;
		}
		#endregion
		
	}
}
