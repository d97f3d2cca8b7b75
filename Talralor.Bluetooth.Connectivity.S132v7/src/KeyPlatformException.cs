/*
 * Raised when a license key doesn't list the current platform.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.S132v7
{
	public class KeyPlatformException : Exception
	{
		public KeyPlatformException(string message) : base(message)
		{
		}
	}
}
