namespace Talralor.Bluetooth.Connectivity.S132v7
{
	/// <summary>
	/// Stand-in for the hidden string pool of the licence code: the hidden strings are not in this
	/// source, so every lookup answers null; no key comparison with it can succeed (an empty string
	/// would equal an empty code).
	/// </summary>
	internal static class ResourceStrings
	{
		internal static string LookupString(int index)
		{
			return null;
		}
	}
}
