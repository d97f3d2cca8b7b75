using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for an authentication passkey display event.
	/// </summary>
	public class AuthenticationPasskeyDisplayEventArgs : EventArgs
	{
		private string _passkey;
		private bool _matchRequest;

		/// <summary>
		/// Get the authentication passkey
		/// </summary>
		public string Passkey
		{
			get { return _passkey; }
			private set { _passkey = value; }
		}

		/// <summary>
		/// Determines if the passkey has to be matched with an identical one shown by the device
		/// </summary>
		public bool MatchRequest
		{
			get { return _matchRequest; }
			private set { _matchRequest = value; }
		}

		/// <summary>
		/// Create a authentication passkey display event arguments instance.
		/// </summary>
		/// <param name="passkey">The passkey</param>
		/// <param name="matchRequest">Determines if the passkey has to be matched with an identical one shown by the device</param>
		public AuthenticationPasskeyDisplayEventArgs(string passkey, bool matchRequest = false)
		{
			// The passkey is kept as a string, so any leading zeros survive as shown.
			Passkey = passkey;
			// Defaults to false, so the passkey is only displayed unless the caller asks for a
			// match.
			MatchRequest = matchRequest;
		}
	}
}
