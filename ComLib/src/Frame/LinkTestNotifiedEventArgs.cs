/*
 * Carries the raw bytes delivered with a link-test notification.
 */
using System;

namespace ComLib.Frame
{
	public class LinkTestNotifiedEventArgs : EventArgs
	{
		public byte[] RawValue { get; }

		public LinkTestNotifiedEventArgs(byte[] rawValue)
		{
			RawValue = rawValue;
		}
	}
}
