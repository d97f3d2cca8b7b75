using System;

namespace Talralor.Bluetooth.Connectivity.S132v5
{
	/// <summary>
	/// Thrown when a decrypted key is past its expiry date.
	/// </summary>
	public class KeyExpiredException : Exception
	{
		public KeyExpiredException(string message) : base(message)
		{
		}
	}
}
