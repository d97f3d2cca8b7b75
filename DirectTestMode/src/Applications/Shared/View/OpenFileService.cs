/*
 * Lets the user pick a single file through the Win32 open dialog and returns its path, or null on
 * cancel. Null arguments leave the dialog's own defaults in place.
 */
using Applications.Shared.ViewModel;
using Microsoft.Win32;

namespace Applications.Shared.View
{
	public class OpenFileService : IOpenFileService
	{
		string IOpenFileService.Show(string fileName, string initialDirectory, string filter)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Multiselect = false;

			if (fileName != null)
			{
				openFileDialog.FileName = fileName;
			}

			if (filter != null)
			{
				openFileDialog.Filter = filter;
			}

			if (initialDirectory != null)
			{
				openFileDialog.InitialDirectory = initialDirectory;
			}
			else
			{
				// Without a start folder, the dialog restores the current directory when it
				// closes.
				openFileDialog.RestoreDirectory = true;
			}

			bool? dialog = openFileDialog.ShowDialog();
			if (dialog == true)
			{
				return openFileDialog.FileName;
			}

			return null;
		}
	}
}
