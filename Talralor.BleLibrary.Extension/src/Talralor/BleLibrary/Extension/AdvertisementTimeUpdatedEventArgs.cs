using System;

namespace Talralor.BleLibrary.Extension
{
	/// <summary>
	/// Defines the <see cref="AdvertisementTimeUpdatedEventArgs" />
	/// </summary>
	public class AdvertisementTimeUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AdvertisementTimeUpdatedEventArgs"/> class.
		/// </summary>
		/// <param name="time">The time<see cref="DateTime"/></param>
		public AdvertisementTimeUpdatedEventArgs(DateTime time)
		{
			// Time is captured once here; the private setter keeps it unchanged for every handler
			// that receives these args.
			this.Time = time;
		}

		/// <summary>
		/// Gets the Time
		/// </summary>
		public DateTime Time { get; private set; }
	}
}
