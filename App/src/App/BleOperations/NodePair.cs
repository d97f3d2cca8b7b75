namespace App.BleOperations
{
	/// <summary>Pair of tree root nodes.</summary>
	internal sealed class NodePair
	{
		
		/// <summary>
		/// First and Second may reference separate trees.
		/// </summary>
		internal Node First;
		
		internal Node Second;
	}
}
