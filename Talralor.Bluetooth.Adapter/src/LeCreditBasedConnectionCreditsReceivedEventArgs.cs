/*
 * Reports the credits received for one channel, together with its Identifier and Cid.
 */
using System;

namespace Talralor.Bluetooth.Adapter {
	public class LeCreditBasedConnectionCreditsReceivedEventArgs : EventArgs {
		private readonly byte _identifier;
		private readonly ushort _cid;
		/// <summary>
		/// Stored as a ushort, so one event carries between 0 and 65535 credits.
		/// </summary>
		private readonly ushort _credits;
		public byte Identifier {
			get { return _identifier; }
		}

		public ushort Cid {
			get { return _cid; }
		}

		public ushort Credits {
			get { return _credits; }
		}

		public LeCreditBasedConnectionCreditsReceivedEventArgs(byte identifier, ushort cid, ushort credits) {
			_identifier = identifier;
			_cid = cid;
			_credits = credits;
		}
	}
}
