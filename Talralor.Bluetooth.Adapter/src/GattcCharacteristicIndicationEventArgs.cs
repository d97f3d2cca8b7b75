/*
 * Carries the bytes of a characteristic indication; the private setter means the array reference
 * is set only by the constructor.
 */
namespace Talralor.Bluetooth.Adapter {
	public class GattcCharacteristicIndicationEventArgs {
		private byte[] _data;

		public byte[] Data {
			get { return _data; }
			private set { _data = value; }
		}

		public GattcCharacteristicIndicationEventArgs(byte[] data) {
			Data = data;
		}
	}
}
