namespace Applications.InterfaceSelection
{
	/// <summary>
	/// Stand-in for the hidden-string pool: the hidden values are not in this source, so every
	/// lookup answers the empty string.
	/// </summary>
	internal static class EmbeddedStrings
	{
		public static string Lookup( int index )
		{
			return string.Empty;
		}
	}
}
