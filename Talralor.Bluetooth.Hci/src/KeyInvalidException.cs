using System;

namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Represents the error which occurs when invalid input is used.
	/// </summary>
	public class KeyInvalidException : System.Exception {
		/// <summary>
		/// Initializes a new instance of the KeyInvalidException class.
		/// </summary>
		public KeyInvalidException(string message) : base(message) { }
	}
}
