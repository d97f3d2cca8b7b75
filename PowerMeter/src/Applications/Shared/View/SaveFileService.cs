/*
 * Shows a modal save dialog and returns the chosen path, or null on cancel; title prefills the
 * file name, and a null directory makes the dialog restore its previous one.
 */
using Applications.Shared.ViewModel;
using Microsoft.Win32;

namespace Applications.Shared.View
{
	public class SaveFileService : ISaveFileService
	{
		string ISaveFileService.Show(string title, string initialDirectory, string filter)
		{
			var dialog = new SaveFileDialog();

			if (title != null)
				dialog.FileName = title;

			if (filter != null)
				dialog.Filter = filter;

			if (initialDirectory != null)
				dialog.InitialDirectory = initialDirectory;
			else
				dialog.RestoreDirectory = true;

			// ShowDialog returns a nullable bool, so only an explicit true counts as confirmation.
			if (dialog.ShowDialog() == true)
				return dialog.FileName;

			return null;
		}
	}
}
