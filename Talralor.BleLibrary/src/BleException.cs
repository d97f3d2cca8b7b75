using System;

namespace Talralor.BleLibrary
{
	/// <summary>
	/// Represents an exception of the BLE library that carries the <see cref="BleResult"/> of the
	/// failed operation.
	/// </summary>
	public class BleException : Exception
	{
		/// <summary>
		/// Gets the result of the failed operation.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BleException"/> class; the message is the
		/// name of the result.
		/// </summary>
		/// <param name="result">The result of the operation.</param>
		public BleException(BleResult result)
			: this(result, result.ToString())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BleException"/> class.
		/// </summary>
		/// <param name="result">The result of the operation.</param>
		/// <param name="message">The message of the exception.</param>
		public BleException(BleResult result, string message)
			: base(message)
		{
			Result = result;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BleException"/> class; the message is the
		/// name of the result.
		/// </summary>
		/// <param name="result">The result of the operation.</param>
		/// <param name="innerException">The exception that caused the failure, or null.</param>
		public BleException(BleResult result, Exception innerException)
			: base(result.ToString(), innerException)
		{
			Result = result;
		}
	}
}
