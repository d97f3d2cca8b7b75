/*
 * Holds the values of an incoming LE credit based connection request: Identifier, LePsm, Mtu, Mps,
 * InitialCredits and Cid. All six are set once by the constructor and are only read afterwards.
 */
using System;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Adapter {
	public class LeCreditBasedConnectionRequestEventArgs : EventArgs {
		private readonly byte _identifier;
		private readonly ushort _lePsm;
		private readonly ushort _mtu;
		private readonly ushort _mps;
		private readonly ushort _initialCredits;
        private readonly ushort _cid;
		public byte Identifier {
			get { return _identifier; }
		}

		public ushort LePsm {
			get { return _lePsm; }
		}

		public ushort Mtu {
			get { return _mtu; }
		}

		public ushort Mps {
			get { return _mps; }
		}

		public ushort InitialCredits {
			get { return _initialCredits; }
		}

        public ushort Cid {
            get { return _cid; }
        }

        /// <summary>
        /// Arguments are stored in the order given, and Cid is the sixth, after initialCredits.
        /// Since five of them are ushort, passing two of them in the wrong order still compiles.
        /// </summary>
        public LeCreditBasedConnectionRequestEventArgs(byte identifier, ushort lePsm, ushort mtu, ushort mps, ushort initialCredits, ushort cid) {
			_identifier = identifier;
			_lePsm = lePsm;
			_mtu = mtu;
			_mps = mps;
			_initialCredits = initialCredits;
            _cid = cid;
		}
	}
}
