namespace Talralor.Bluetooth.Connectivity.S132v7
{
	/// <summary>
	/// Stand-in for the hidden string pool of the licence code: the hidden strings are not in this
	/// source, so every lookup answers "".
	/// </summary>
	internal static class ResourceStrings
	{
		internal static string LookupString(int index)
		{
			return "";
		}
	}
}
