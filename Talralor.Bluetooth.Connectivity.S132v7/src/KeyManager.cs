namespace Talralor.Bluetooth.Connectivity.S132v7
{
	/// <summary>
	/// Static entry point for unlocking; all calls go to the one shared validator instance.
	/// </summary>
	public abstract class KeyManager
	{
		#region | Public Methods |

		/// <summary>
		/// Unlocks this plugin.
		/// </summary>
		/// <param name="key">License key as byte[]</param>
		public static void Unlock(byte[] key)
		{
			KeyValidatorProvider.GetValidator().UnlockFromBytes(key);
		}

		/// <summary>
		/// Unlocks this plugin.
		/// </summary>
		/// <param name="key">License key as string</param>
		public static void Unlock(string key)
		{
			KeyValidatorProvider.GetValidator().UnlockFromText(key);
		}

		#endregion
	}
}
