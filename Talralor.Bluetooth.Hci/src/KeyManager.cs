namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Used to manage the license of the assembly.
	/// </summary>
	public abstract class KeyManager {
		/// <summary>
		/// Unlock with key. Check license status.
		/// </summary>
		/// <param name="key">License key</param>
		/// <exception cref="KeyInvalidException">Invalid key.</exception>
		public static void Unlock(byte[] key) {
			// Every call goes to the one shared instance, so unlock state is process-wide.
			KeyFacade.GetInstance().Unlock(key);
		}

		/// <summary>
		/// Unlock with key. Check license status.
		/// </summary>
		/// <param name="key">License key. Hexadecimal string which represents byte array like 123123ABCBBCEF123123ABCBBCEF123123ABCBBCEF123123ABCBBCEF1234567899663fffffffffffffffffffff</param>
		/// <exception cref="KeyInvalidException">Invalid key.</exception>
		public static void Unlock(string key) {
			// The string is turned into bytes before decryption; text that cannot be converted
			// raises KeyInvalidException.
			KeyFacade.GetInstance().Unlock(key);
		}
	}
}
