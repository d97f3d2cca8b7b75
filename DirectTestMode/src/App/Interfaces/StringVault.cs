namespace App.Interfaces
{
	/// <summary>
	/// Stand-in for the hidden-string pool: the hidden values are not in this source, so every
	/// lookup answers the empty string.
	/// </summary>
	internal static class StringVault
	{
		public static string LookUpString( int index )
		{
			return string.Empty;
		}
	}
}
