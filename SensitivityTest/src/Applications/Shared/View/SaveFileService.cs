using Applications.Shared.ViewModel;

using Microsoft.Win32;

namespace Applications.Shared.View
{
    /// <summary>
    /// Implements logic to show the dialog for saving files
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class SaveFileService : ISaveFileService
    {
        #region IFileDialog Members
        /// <summary>
        /// Navigates to the window for the FileDialog view.
        /// </summary>
        /// <param name="name">
        /// The name to be used as the default name for selection.
        /// </param>
        /// <param name="path">
        /// The location where the dialog should default too.
        /// </param>
        /// <param name="filter">
        /// The filter text shown for types of files to select.
        /// </param>
        /// <returns>
        /// The selected file name, or null when the dialog was cancelled.
        /// </returns>
        string ISaveFileService.Show(string name, string path, string filter)
        {
            // Null arguments leave the dialog defaults in place.
            SaveFileDialog FileDialog = new SaveFileDialog();

            if (name != null)
                FileDialog.FileName = name;

            if (filter != null)
                FileDialog.Filter = filter;

            // Without a start folder, RestoreDirectory restores the process's current directory
            // once the dialog closes.
            if (path != null)
                FileDialog.InitialDirectory = path;
            else
                FileDialog.RestoreDirectory = true;

            // Only an explicit true confirms a name; callers get null on cancel and must check
            // before writing.
            bool? result = FileDialog.ShowDialog();
            if (result == true)
                return FileDialog.FileName;
            else
                return null;
        }
        #endregion
    }
}
