namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Stand-in for a hidden-value pool: the strings KeyImplementation reads from it are not in
	/// this source. Every lookup answers null, so no serial number or key comparison with it can
	/// succeed (an empty string would equal an empty one).
	/// </summary>
	internal static class KeyStrings {
		internal static string Get(int index) {
			return null;
		}
	}
}
