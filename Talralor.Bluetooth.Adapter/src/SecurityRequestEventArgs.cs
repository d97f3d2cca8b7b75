/*
 * Carries the three flags of a security request, Bond, Mitm and Lesc, each fixed by the
 * constructor. Because all three are bool, passing them out of order still compiles.
 */
using System;

namespace Talralor.Bluetooth.Adapter {
	public class SecurityRequestEventArgs : EventArgs {
		private readonly bool _bond;
		private readonly bool _mitm;
		private readonly bool _lesc;

		public bool Bond {
			get { return _bond; }
		}

		public bool Mitm {
			get { return _mitm; }
		}

		public bool Lesc {
			get { return _lesc; }
		}

		public SecurityRequestEventArgs(bool bond, bool mitm, bool lesc) {
			_bond = bond;
			_mitm = mitm;
			_lesc = lesc;
		}
	}
}
