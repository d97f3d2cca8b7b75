using System;

namespace Talralor.BleLibrary.Extension
{
	/// <summary>
	/// Defines the <see cref="IsInactiveUpdatedEventArgs" />
	/// </summary>
	public class IsInactiveUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IsInactiveUpdatedEventArgs"/> class.
		/// </summary>
		/// <param name="isInactive">True if the peripheral has not been seen for the inactive timeout</param>
		public IsInactiveUpdatedEventArgs(bool isInactive)
		{
			this.IsInactive = isInactive;
		}

		/// <summary>
		/// Gets a value indicating if the peripheral is inactive
		/// </summary>
		public bool IsInactive { get; private set; }
	}
}
