namespace Talralor.Bluetooth.Connectivity.S132v7
{
	/// <summary>
	/// The licence validator behind KeyManager, the Softdevice commands and the event dispatch.
	/// </summary>
	internal interface IKeyValidator
	{
		/// <summary>
		/// Throws when no key is accepted and the grace period is over.
		/// </summary>
		void EnsureUnlocked();

		bool CheckValidity();

		void UnlockFromText(string key);

		void UnlockFromBytes(byte[] key);

		void ActivateWithCode(string key);
	}
}
