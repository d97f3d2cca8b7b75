using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a security changed event.
	/// </summary>
	public class SecurityChangedEventArgs : EventArgs
	{
		private readonly SecuritySet _security;

		/// <summary>
		/// The new security.
		/// </summary>
		public SecuritySet Security
		{
			get { return _security; }
		}

		/// <summary>
		/// Create security changed event arguments instance.
		/// </summary>
		/// <param name="newSecurity">The new security.</param>
		public SecurityChangedEventArgs(SecuritySet newSecurity)
		{
			// Stored as given; may be null.
			_security = newSecurity;
		}
	}
}
