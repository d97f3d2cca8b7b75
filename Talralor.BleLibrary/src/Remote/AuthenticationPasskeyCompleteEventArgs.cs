using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for an authentication completed via entered passkey event.
	/// </summary>
	public class AuthenticationPasskeyCompleteEventArgs : EventArgs
	{
		/// <summary>
		/// Create an authentication completed via entered passkey event arguments instance.
		/// </summary>
		public AuthenticationPasskeyCompleteEventArgs()
		{
		}
	}
}
