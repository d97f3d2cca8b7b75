namespace Talralor.BleLibrary
{
	/// <summary>
	/// Represents an exception of a not connectable BLE device.
	/// </summary>
	/// <seealso cref="Talralor.BleLibrary.BleException" />
	public class NotConnectableException : BleException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NotConnectableException"/> class.
		/// </summary>
		/// <param name="message">The message of the exception.</param>
		public NotConnectableException(string message)
			: base(BleResult.NotConnectable, message)
		{
		}
	}
}
