using System;

namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Represents the error which occurs when trying to unlock on non supported platform.
	/// </summary>
	public class KeyPlatformException : System.Exception {
		/// <summary>
		/// Initializes a new instance of the KeyPlatformException class.
		/// </summary>
		public KeyPlatformException(string message) : base(message) { }
	}
}
