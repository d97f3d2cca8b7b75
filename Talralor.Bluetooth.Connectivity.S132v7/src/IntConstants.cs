namespace Talralor.Bluetooth.Connectivity.S132v7
{
	/// <summary>
	/// Stand-in for the hidden constant pool of the licence code: the hidden values are not in
	/// this source, so every lookup answers -1; a grace period of 0 would still hold the instant of
	/// construction, -1 ends it before it starts.
	/// </summary>
	internal static class IntConstants
	{
		internal static int ycyr(int index)
		{
			return -1;
		}
	}
}
