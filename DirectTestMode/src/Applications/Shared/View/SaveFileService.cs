/*
 * Asks the user for a file name through the Win32 save dialog and returns the chosen path, or null
 * on cancel. Null arguments keep the dialog defaults.
 */
using Applications.Shared.ViewModel;
using Microsoft.Win32;

namespace Applications.Shared.View
{
	public class SaveFileService : ISaveFileService
	{
		string ISaveFileService.Show(string fileName, string initialDirectory, string filter)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();

			if (fileName != null)
			{
				saveFileDialog.FileName = fileName;
			}

			if (filter != null)
			{
				saveFileDialog.Filter = filter;
			}

			if (initialDirectory != null)
			{
				saveFileDialog.InitialDirectory = initialDirectory;
			}
			else
			{
				saveFileDialog.RestoreDirectory = true;
			}

			// ShowDialog returns a nullable bool, and only true means a name was confirmed.
			bool? dialog = saveFileDialog.ShowDialog();
			if (dialog == true)
			{
				return saveFileDialog.FileName;
			}

			return null;
		}
	}
}
