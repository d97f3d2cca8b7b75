using Applications.Shared.ViewModel;

using System.Windows;

namespace Applications.Shared.View
{
    /// <summary>
    /// Implements logic to show a window that displays a message and returns the user selection.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class MessageBoxService : IMessageBoxService
    {
        #region IMessageBoxService Members
        /// <summary>
        /// Opens a window that displays a MessageBox and returns the result
        /// of the user selection.
        /// </summary>
        /// <param name="message">
        /// The text to show on the MessageBox.
        /// </param>
        /// <param name="title">
        /// The title of the MessageBox window.
        /// </param>
        /// <param name="buttons">
        /// A ModelView Enum to represent the buttons for a MessageBox.
        /// </param>
        /// <param name="image">
        /// A ModelView Enum to represent the symbol for a MessageBox.
        /// </param>
        /// <returns>
        /// Returns the mapped enum value for the button that was clicked.
        /// </returns>
        public ViewModel.MessageBoxResult Show(string message, string title, ViewModel.MessageBoxButton buttons, ViewModel.MessageBoxImage image)
        {
            // Converts the view model enums to WPF values and the clicked result back, so callers
            // work only with the view model types.
            return GetResult(MessageBox.Show(message, title, GetButtons(buttons), GetImage(image)));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Unknown button values fall back to YesNoCancel, which still offers a Cancel button.
        /// </summary>
        private System.Windows.MessageBoxButton GetButtons(ViewModel.MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case ViewModel.MessageBoxButton.OK: return System.Windows.MessageBoxButton.OK;
                case ViewModel.MessageBoxButton.OKCancel: return System.Windows.MessageBoxButton.OKCancel;
                case ViewModel.MessageBoxButton.YesNoCancel: return System.Windows.MessageBoxButton.YesNoCancel;
                case ViewModel.MessageBoxButton.YesNo: return System.Windows.MessageBoxButton.YesNo;
                default: return System.Windows.MessageBoxButton.YesNoCancel;
            }
        }

        /// <summary>
        /// Symbols are renamed on the way through: Exclamation shows as Warning, Hand as Error and
        /// Asterisk as Information.
        /// </summary>
        private System.Windows.MessageBoxImage GetImage(ViewModel.MessageBoxImage image)
        {
            switch (image)
            {
                case ViewModel.MessageBoxImage.Exclamation: return System.Windows.MessageBoxImage.Warning;
                case ViewModel.MessageBoxImage.Hand: return System.Windows.MessageBoxImage.Error;
                case ViewModel.MessageBoxImage.Asterisk: return System.Windows.MessageBoxImage.Information;
                case ViewModel.MessageBoxImage.Question: return System.Windows.MessageBoxImage.Question;
                case ViewModel.MessageBoxImage.None: return System.Windows.MessageBoxImage.None;
                // Any unlisted symbol value shows the error icon.
                default: return System.Windows.MessageBoxImage.Error;
            }
        }

        /// <summary>
        /// Callers see None for the None result and for any result other than OK, Cancel, Yes or
        /// No, so None cannot be told apart from an unmapped result.
        /// </summary>
        private ViewModel.MessageBoxResult GetResult(System.Windows.MessageBoxResult result)
        {
            switch (result)
            {
                case System.Windows.MessageBoxResult.None: return ViewModel.MessageBoxResult.None;
                case System.Windows.MessageBoxResult.OK: return ViewModel.MessageBoxResult.OK;
                case System.Windows.MessageBoxResult.Cancel: return ViewModel.MessageBoxResult.Cancel;
                case System.Windows.MessageBoxResult.Yes: return ViewModel.MessageBoxResult.Yes;
                case System.Windows.MessageBoxResult.No: return ViewModel.MessageBoxResult.No;
                default: return ViewModel.MessageBoxResult.None;
            }
        }
        #endregion
    }
}
