using System;

namespace Talralor.BleLibrary
{
	/// <summary>
	/// Represents an exception of a not supported feature.
	/// </summary>
	public class NotSupportedException : BleException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NotSupportedException"/> class.
		/// </summary>
		/// <param name="message">The message of the exception.</param>
		public NotSupportedException(string message)
			: base(BleResult.NotSupported, message)
		{
		}
	}
}
