using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for an authentication passkey entry event.
	/// </summary>
	public class AuthenticationPasskeyEntryEventArgs : EventArgs
	{
		/// <summary>
		/// Create an authentication passkey entry event arguments instance.
		/// </summary>
		public AuthenticationPasskeyEntryEventArgs()
		{
		}
	}
}
