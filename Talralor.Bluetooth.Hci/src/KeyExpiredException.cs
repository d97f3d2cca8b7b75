using System;

namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Represents the error which occurs when trying to unlock with an expired key.
	/// </summary>
	public class KeyExpiredException : System.Exception {
		/// <summary>
		/// Initializes a new instance of the KeyExpiredException class.
		/// </summary>
		public KeyExpiredException(string message) : base(message) { }
	}
}
