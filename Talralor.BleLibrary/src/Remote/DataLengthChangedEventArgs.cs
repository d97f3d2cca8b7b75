using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a data length changed event.
	/// </summary>
	public class DataLengthChangedEventArgs : EventArgs
	{
		private readonly DataLengthSet _dataLength;

		/// <summary>
		/// The new data length.
		/// </summary>
		public DataLengthSet DataLength
		{
			get { return _dataLength; }
		}

		/// <summary>
		/// Create data length changed event arguments instance.
		/// </summary>
		/// <param name="newDataLength">The new data length.</param>
		public DataLengthChangedEventArgs(DataLengthSet newDataLength)
		{
			// Stored as given; may be null.
			_dataLength = newDataLength;
		}
	}
}
