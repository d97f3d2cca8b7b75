/*
 * Identifies a closed LE credit based connection by its Identifier and Cid; both values are set
 * only by the constructor.
 */
using System;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Adapter {

	public class LeCreditBasedConnectionClosedEventArgs : EventArgs {
		private readonly byte _identifier;
		private readonly ushort _cid;

		public byte Identifier {
			get { return _identifier; }
		}

		public ushort Cid {
			get { return _cid; }
		}

		public LeCreditBasedConnectionClosedEventArgs(byte identifier, ushort cid) {
			_identifier = identifier;
			_cid = cid;
		}
	}
}
