namespace Talralor.BleLibrary
{
	/// <summary>
	/// Represents an exception of a BLE device that is not connected.
	/// </summary>
	/// <seealso cref="Talralor.BleLibrary.BleException" />
	public class NotConnectedException : BleException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NotConnectedException"/> class.
		/// </summary>
		/// <param name="message">The message of the exception.</param>
		public NotConnectedException(string message)
			: base(BleResult.NotConnected, message)
		{
		}
	}
}
