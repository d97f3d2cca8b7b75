namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// The licence state as the event helpers ask for it. It answers through the library's key
	/// implementation (see KeyManager), so it is correct only while that reports the library as
	/// signed: unlocked by a valid key, or inside the evaluation window.
	/// </summary>
	internal sealed class NonCoreSecurity {
		private static readonly NonCoreSecurity instance = new NonCoreSecurity();

		internal static NonCoreSecurity GetDefault() {
			return instance;
		}

		internal bool CheckCorrect() {
			return KeyFacade.GetInstance().IsSigned();
		}
	}
}
