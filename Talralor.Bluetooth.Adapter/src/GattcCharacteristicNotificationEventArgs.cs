/*
 * Carries the bytes of a characteristic notification; the private setter means the array reference
 * is set only by the constructor.
 */
namespace Talralor.Bluetooth.Adapter {
	public class GattcCharacteristicNotificationEventArgs {
		private byte[] _data;

		public byte[] Data {
			get { return _data; }
			private set { _data = value; }
		}

		public GattcCharacteristicNotificationEventArgs(byte[] data) {
			Data = data;
		}
	}
}
