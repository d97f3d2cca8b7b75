namespace Applications.InterfaceSelection
{
	/// <summary>
	/// Stand-in for the hidden-constant pool: the hidden values are not in this source, so every
	/// lookup answers 0.
	/// </summary>
	internal static class ConstantPool
	{
		public static int Lookup( int index )
		{
			return 0;
		}
	}
}
