using System.IO;
using System.Reflection;

namespace Helper.Interfaces
{
	/// <summary>
	/// Both methods look up the resource by file name inside the given assembly.
	/// </summary>
	public interface IRessourceHelper
	{
        /// <summary>
        /// Gets the embedded resource as string.
        /// </summary>
        /// <returns>The embedded resource as string.</returns>
        /// <param name="assembly">Assembly.</param>
        /// <param name="resourceFileName">Resource file name.</param>
        string GetEmbeddedResourceAsString(Assembly assembly, string resourceFileName);

        /// <summary>
        /// Gets the embedded resource stream.
        /// </summary>
        /// <returns>The embedded resource stream, Dont forget to dispose.</returns>
        /// <param name="assembly">Assembly.</param>
        /// <param name="resourceFileName">Resource file name.</param>
        Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName);

    }
}
