/*
 * Raised when a license key can't be converted, decrypted or parsed.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.S132v7
{
	public class KeyInvalidException : Exception
	{
		public KeyInvalidException(string message) : base(message)
		{
		}
	}
}
