/*
 * Delivers bytes received on the channel given by Cid; the array is stored by reference, not
 * copied.
 */
using System;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Adapter {

	public class LeCreditBasedConnectionRxEventArgs : EventArgs {
		private readonly ushort _cid;
		private readonly byte[] _data;

		public ushort Cid {
			get { return _cid; }
		}

		public byte[] Data {
			get { return _data; }
		}

		public LeCreditBasedConnectionRxEventArgs(ushort cid, byte[] data) {
			_cid = cid;
			_data = data;
		}
	}
}
