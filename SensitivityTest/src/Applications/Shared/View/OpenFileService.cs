using Applications.Shared.ViewModel;

using Microsoft.Win32;

namespace Applications.Shared.View
{
    /// <summary>
    /// Implements logic to show the dialog for opening files
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class OpenFileService : IOpenFileService
    {
        #region IOpenFileService Members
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
        string IOpenFileService.Show(string name, string path, string filter)
        {
            OpenFileDialog FileDialog = new OpenFileDialog();
            // Only one file can be picked, so FileName holds the whole selection.
            FileDialog.Multiselect = false;

            if (name != null)
                FileDialog.FileName = name;

            if (filter != null)
                FileDialog.Filter = filter;

            // Without a start folder, RestoreDirectory puts the process's current directory back
            // after the dialog closes, so relative paths used elsewhere keep their meaning.
            if (path != null)
                FileDialog.InitialDirectory = path;
            else
                FileDialog.RestoreDirectory = true;

            // ShowDialog returns a nullable bool; only true counts as a choice, false or null give
            // null.
            bool? result = FileDialog.ShowDialog();
            if (result == true)
                return FileDialog.FileName;
            else
                return null;
        }
        #endregion
    }
}
