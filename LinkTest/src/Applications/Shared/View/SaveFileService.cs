/*
 * Wraps the Win32 save-file dialog the same way as the open-file service. Non-null arguments
 * preset the name, filter and folder, and the method returns the chosen path, or null on cancel.
 */
#region Using statements

using Microsoft.Win32;

#endregion

namespace Applications.Shared.View
{
    public class SaveFileService : ViewModel.ISaveFileService
    {
        string ViewModel.ISaveFileService.Show( string filename, string initialDirectory, string filter )
        {
            var saveFileDialog = new SaveFileDialog();

            if (filename != null)
            {
                saveFileDialog.FileName = filename;
            }

            if (filter != null)
            {
                saveFileDialog.Filter = filter;
            }

            if (initialDirectory == null)
            {
                saveFileDialog.RestoreDirectory = true;
            }
            else
            {
                saveFileDialog.InitialDirectory = initialDirectory;
            }

            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel.
            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }
    }
}
