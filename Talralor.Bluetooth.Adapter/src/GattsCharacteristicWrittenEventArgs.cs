/*
 * Pairs the bytes written to a server characteristic with the kind of write used.
 */
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Adapter {
	public class GattsCharacteristicWrittenEventArgs {
		private byte[] _data;
		private readonly WriteType _writeType;

		public byte[] Data {
			get { return _data; }
			private set { _data = value; }
		}

		public WriteType WriteType {
			get { return _writeType; }
		}

		/// <summary>
		/// The caller's array is stored as given, not copied, so later changes to it show through
		/// Data.
		/// </summary>
		public GattsCharacteristicWrittenEventArgs(byte[] data, WriteType writeType) {
			Data = data;
			_writeType = writeType;
		}

	}
}
