/*
 * Exception that carries the result code of a rejected LE credit based connection, with or without
 * a message.
 */
using System;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Adapter {
	public class LeCreditBasedConnectionRejectException : Exception {
		private readonly LeCreditBasedConnectionResponseResult _reason;
		public LeCreditBasedConnectionResponseResult Reason {
			get { return _reason; }
		}

		/// <summary>
		/// Message keeps the base Exception default here; use the other overload to supply text.
		/// </summary>
		public LeCreditBasedConnectionRejectException(LeCreditBasedConnectionResponseResult reason) {
			_reason = reason;
		}

		public LeCreditBasedConnectionRejectException(LeCreditBasedConnectionResponseResult reason, string message)
			: base(message) {
			_reason = reason;
		}

		/// <summary>
		/// Returns one fixed sentence built from Reason's string form, so neither the message nor
		/// the stack trace appears in the output.
		/// </summary>
		public override string ToString() {
			return string.Format("LE credit based connection is rejected with reason '{0}'", Reason);
		}
	}
}
