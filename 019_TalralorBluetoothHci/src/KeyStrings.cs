namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Stand-in for a hidden-value pool: the strings KeyImplementation reads from it are not in
	/// this source. Every lookup answers an empty string.
	/// </summary>
	internal static class KeyStrings {
		internal static string Get(int index) {
			return string.Empty;
		}
	}
}
