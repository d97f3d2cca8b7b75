using System;

namespace Talralor.BleLibrary.Local
{
	/// <summary>
	/// Event arguments for a fatal error of the central, for example a lost adapter.
	/// </summary>
	public class FatalErrorEventArgs : EventArgs
	{
		/// <summary>
		/// The description of the error.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Create a fatal error event arguments instance.
		/// </summary>
		/// <param name="message">The description of the error.</param>
		public FatalErrorEventArgs(string message)
		{
			Message = message;
		}
	}
}
