/*
 * Shows a single-selection open-file dialog through the view-model IOpenFileService interface and
 * returns the chosen path, or null when the user does not confirm. Each argument is applied only
 * when it is not null.
 */
using Applications.Shared.ViewModel;
using Microsoft.Win32;

namespace Applications.Shared.View
{
	public class OpenFileService : IOpenFileService
	{
		string IOpenFileService.Show( string defaultFileName, string initalDirectory, string extension )
		{
			var openFileDialog = new OpenFileDialog();
			openFileDialog.Multiselect = false;

			if ( defaultFileName != null )
			{
				openFileDialog.FileName = defaultFileName;
			}

			if ( extension != null )
			{
				// The extension is used unchanged as the dialog filter, so it must already be in
				// the "Description|*.ext" filter format.
				openFileDialog.Filter = extension;
			}

			if ( initalDirectory != null )
			{
				openFileDialog.InitialDirectory = initalDirectory;
			}
			else
			{
				openFileDialog.RestoreDirectory = true;
			}

			bool? result = openFileDialog.ShowDialog();
			// ShowDialog returns a nullable bool, and only an explicit true counts as
			// confirmation.
			if ( result == true )
			{
				return openFileDialog.FileName;
			}

			return null;
		}
	}
}
