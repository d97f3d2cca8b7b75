using System;

namespace Talralor.BleLibrary
{
	/// <summary>
	/// Represents an exception of a timeout.
	/// </summary>
	public class TimeoutException : BleException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TimeoutException"/> class.
		/// </summary>
		/// <param name="message">The message of the exception.</param>
		public TimeoutException(string message)
			: base(BleResult.Timeout, message)
		{
		}
	}
}
