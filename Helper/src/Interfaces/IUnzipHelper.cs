using System.Threading.Tasks;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace Helper.Interfaces
{
	/// <summary>
	/// Both calls return false on failure instead of throwing.
	/// </summary>
	public interface IUnzipHelper
	{
		/// <summary>
		/// Unzips the file.
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="zipFilePath">Zip file path.</param>
		Task<bool> UnzipFile(string zipFilePath);

		/// <summary>
		/// Unzips the bundled ressource.
		/// </summary>
		/// <returns>The bundled ressource.</returns>
		/// <param name="assemblyContainingZip">Assembly containing zip.</param>
		/// <param name="zipfileName">Zipfile name.</param>
		/// <param name="outputFolderName">Output folder name.</param>
		Task<bool> UnzipBundledRessource(Assembly assemblyContainingZip, string zipfileName, string outputFolderName = "");
	}
}
