namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Stand-in for a hidden-value pool: the numbers KeyImplementation reads from it are not in
	/// this source. Every lookup answers 0.
	/// </summary>
	internal static class KeyNumbers {
		internal static int Get(int index) {
			return 0;
		}
	}
}
