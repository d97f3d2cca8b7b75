/*
 * Holds the connection that went down and the HCI error code reported for it; both are set once in
 * the constructor and can only be read afterwards.
 */
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Adapter {
	public class DisconnectedEventArgs {
		private readonly IConnection _connection;
        private readonly HciErrorCode _reason;

		public IConnection Connection {
			get { return _connection; }
		}

        public HciErrorCode Reason {
            get { return _reason; }
        }

		public DisconnectedEventArgs(IConnection connection, HciErrorCode reason) {
			_connection = connection;
            _reason = reason;
		}
	}
}
