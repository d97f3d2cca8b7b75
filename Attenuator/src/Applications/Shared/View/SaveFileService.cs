/*
 * Shows a save-file dialog through the view-model ISaveFileService interface, applying each
 * non-null argument, and returns the chosen path or null when the dialog is not confirmed.
 */
using Applications.Shared.ViewModel;
using Microsoft.Win32;

namespace Applications.Shared.View
{
	public class SaveFileService : ISaveFileService
	{
		string ISaveFileService.Show( string defaultFileName, string initalDirectory, string extension )
		{
			var openFileDialog = new SaveFileDialog();

			if ( defaultFileName != null )
			{
				openFileDialog.FileName = defaultFileName;
			}

			if ( initalDirectory != null )
			{
				openFileDialog.InitialDirectory = initalDirectory;
			}
			else
			{
				openFileDialog.RestoreDirectory = true;
			}

			if ( extension != null )
			{
				// The extension must already be a complete filter string such as "Text|*.txt".
				openFileDialog.Filter = extension;
			}

			bool? result = openFileDialog.ShowDialog();
			if ( result == true )
			{
				return openFileDialog.FileName;
			}

			// Cancelling or closing the dialog yields null rather than an empty path.
			return null;
		}
	}
}
