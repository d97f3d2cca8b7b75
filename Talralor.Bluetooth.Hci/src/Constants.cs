namespace Talralor.Bluetooth.Hci {

	/// <summary>
	/// Defines the constants used for the Bluetooth protocol.
	/// </summary>
	public static class Constants {
		/// <summary>
		/// 0xffff marks the absence of a connection handle.
		/// </summary>
		public const ushort InvalidConnectionHandle = 0xffff;
	}
}
