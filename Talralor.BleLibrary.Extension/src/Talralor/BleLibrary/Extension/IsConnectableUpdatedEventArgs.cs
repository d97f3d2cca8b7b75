using System;

namespace Talralor.BleLibrary.Extension
{
	/// <summary>
	/// Defines the <see cref="IsConnectableUpdatedEventArgs" />
	/// </summary>
	public class IsConnectableUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IsConnectableUpdatedEventArgs"/> class.
		/// </summary>
		/// <param name="isConnectable">True if the peripheral is connectable</param>
		public IsConnectableUpdatedEventArgs(bool isConnectable)
		{
			this.IsConnectable = isConnectable;
		}

		/// <summary>
		/// Gets a value indicating if the peripheral is connectable
		/// </summary>
		public bool IsConnectable { get; private set; }
	}
}
