using System;

namespace Talralor.BleLibrary.Extension
{
	/// <summary>
	/// Defines the <see cref="LastSeenUpdatedEventArgs" />
	/// </summary>
	public class LastSeenUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LastSeenUpdatedEventArgs"/> class.
		/// </summary>
		/// <param name="lastSeen">The time (UTC) the peripheral was last seen</param>
		public LastSeenUpdatedEventArgs(DateTime lastSeen)
		{
			this.LastSeen = lastSeen;
		}

		/// <summary>
		/// Gets the time (UTC) the peripheral was last seen
		/// </summary>
		public DateTime LastSeen { get; private set; }
	}
}
