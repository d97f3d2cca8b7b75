/*
 * Implements the view-model message box interface on top of the WPF MessageBox, so callers in the
 * view-model layer work only with their own enums. Show maps the requested buttons and image to
 * their WPF counterparts, displays the modal box and maps the WPF result back. Each converter
 * handles its known members one by one and falls back to a fixed default for any other value.
 */
#region Using statements

using System;
using System.Windows;

#endregion

namespace Applications.Shared.View
{
    public class MessageBoxService : ViewModel.IMessageBoxService
    {
        /// <summary>
        /// Blocks until the user dismisses the box; the WPF result is then translated back into the
        /// view-model enum.
        /// </summary>
        public ViewModel.MessageBoxResult Show( String message, String title, ViewModel.MessageBoxButton buttons, ViewModel.MessageBoxImage image )
        {
            return ConvertMessageBoxResult( MessageBox.Show( message, title, ConvertMessageBoxButton( buttons ), ConvertMessageBoxImage( image ) ) );
        }

        #region Auxilliary functions

        private MessageBoxButton ConvertMessageBoxButton( ViewModel.MessageBoxButton messageBoxButton )
        {
            switch(messageBoxButton)
            {
                case ViewModel.MessageBoxButton.OK: return MessageBoxButton.OK;
                case ViewModel.MessageBoxButton.OKCancel: return MessageBoxButton.OKCancel;
                case ViewModel.MessageBoxButton.YesNoCancel: return MessageBoxButton.YesNoCancel;
                case ViewModel.MessageBoxButton.YesNo: return MessageBoxButton.YesNo;
            }

            // Any value not listed above, such as an undefined integer cast to the enum, falls
            // back to a box with Yes, No and Cancel buttons.
            return MessageBoxButton.YesNoCancel;
        }

        private MessageBoxImage ConvertMessageBoxImage( ViewModel.MessageBoxImage messageBoxImage )
        {
            
            switch(messageBoxImage)
            {
                case ViewModel.MessageBoxImage.None: return MessageBoxImage.None;
                case ViewModel.MessageBoxImage.Asterisk: return MessageBoxImage.Asterisk;
                case ViewModel.MessageBoxImage.Error: return MessageBoxImage.Error;
                case ViewModel.MessageBoxImage.Exclamation: return MessageBoxImage.Exclamation;
                case ViewModel.MessageBoxImage.Question: return MessageBoxImage.Question;
            }

            // Unlisted values show the error icon rather than no icon.
            return MessageBoxImage.Error;
        }

        private ViewModel.MessageBoxResult ConvertMessageBoxResult( MessageBoxResult messageBoxResult )
        {
            switch( messageBoxResult )
            {
                case MessageBoxResult.None: return ViewModel.MessageBoxResult.None;
                case MessageBoxResult.OK: return ViewModel.MessageBoxResult.OK;
                case MessageBoxResult.Cancel: return ViewModel.MessageBoxResult.Cancel;
                case MessageBoxResult.Yes: return ViewModel.MessageBoxResult.Yes;
                case MessageBoxResult.No: return ViewModel.MessageBoxResult.No;
            }

            // WPF results with no counterpart in the switch are reported as None.
            return ViewModel.MessageBoxResult.None;
        }

        #endregion
    }
}
