namespace App.BleOperations
{
	/// <summary>A node of a binary tree.</summary>
	internal sealed class Node
	{
		
		/// <summary>
		/// Flag and Code are set per node.
		/// </summary>
		internal bool Flag;
		
		internal ushort Code;
		
		internal Node Left;
		
		internal Node Right;
	}
}
