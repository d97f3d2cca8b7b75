/*
 * Shows a modal single-file open dialog and returns the chosen path, or null when the dialog is
 * cancelled; any argument passed as null leaves that dialog setting untouched.
 */
using Applications.Shared.ViewModel;
using Microsoft.Win32;

namespace Applications.Shared.View
{
	public class OpenFileService : IOpenFileService
	{
		string IOpenFileService.Show(string title, string initialDirectory, string filter)
		{
			var dialog = new OpenFileDialog();

			if (filter != null)
				dialog.Filter = filter;

			if (initialDirectory != null)
				dialog.InitialDirectory = initialDirectory;
			else
				dialog.RestoreDirectory = true;

			// The title argument becomes the prefilled file name, not the window caption.
			if (title != null)
				dialog.FileName = title;

			dialog.Multiselect = false;

			if (dialog.ShowDialog() == true)
				return dialog.FileName;

			return null;
		}
	}
}
