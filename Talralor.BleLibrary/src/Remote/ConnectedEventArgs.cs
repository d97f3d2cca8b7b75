using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for an connected event.
	/// </summary>
	public class ConnectedEventArgs : EventArgs
	{
		/// <summary>
		/// Create an connected event arguments instance.
		/// </summary>
		public ConnectedEventArgs()
		{
		}
	}
}
