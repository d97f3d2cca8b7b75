/*
 * Wraps the Win32 open-file dialog behind the view-model file-picking interface. Only non-null
 * arguments are applied to the dialog, and the method returns the chosen path, or null when the
 * user cancels.
 */
#region Using statements

using Microsoft.Win32;

#endregion

namespace Applications.Shared.View
{
    public class OpenFileService : ViewModel.IOpenFileService
    {
        /// <summary>
        /// This is an explicit interface implementation, so the method can only be called through a
        /// reference typed as the interface.
        /// </summary>
        string ViewModel.IOpenFileService.Show( string filename, string initialDirectory, string filter ) 
            
        {

            var openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;

            if (filename != null)
            {
                openFileDialog.FileName = filename;
            }

            if (filter != null)
            {
                openFileDialog.Filter = filter;
            }

            if (initialDirectory == null)
            {
                openFileDialog.RestoreDirectory = true;
            }
            else
            {
                openFileDialog.InitialDirectory = initialDirectory;
            }

            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }
    }
}
