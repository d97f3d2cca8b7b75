namespace Talralor.Bluetooth.Connectivity.S132v7
{
	/// <summary>
	/// Stand-in for the hidden constant pool of the licence code: the hidden values are not in
	/// this source, so every lookup answers 0.
	/// </summary>
	internal static class IntConstants
	{
		internal static int ycyr(int index)
		{
			return 0;
		}
	}
}
