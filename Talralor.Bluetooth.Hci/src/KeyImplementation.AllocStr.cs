namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Stand-in for a hidden-value pool: the strings KeyImplementation builds with AllocStr are
	/// not in this source. Every lookup answers an empty string.
	/// </summary>
	internal partial class KeyImplementation {
		private static string AllocStr(params int[] codes) {
			return string.Empty;
		}
	}
}
