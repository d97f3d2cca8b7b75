/*
 * Adapts the view-model message box abstraction to the WPF MessageBox. Show converts the
 * view-model button set and icon into their WPF enums, shows the blocking dialog, and maps the WPF
 * result back into the view-model result enum, so callers deal only with the view-model types.
 * Each converter is a plain switch with a fixed fallback for values it does not list.
 */
using Applications.Shared.ViewModel;

namespace Applications.Shared.View
{
	public class MessageBoxService : IMessageBoxService
	{
		public MessageBoxResult Show( string message, string title, MessageBoxButton buttons, MessageBoxImage image )
		{
			// The conversions run before the dialog opens, and the result conversion runs after
			// the user closes it.
			return ConvertVMResult( System.Windows.MessageBox.Show( message, title, ConvertButtons( buttons ), ConvertImage( image ) ) );
		}

		private System.Windows.MessageBoxButton ConvertButtons( MessageBoxButton buttons )
		{
			switch ( buttons )
			{
				case MessageBoxButton.OK: return System.Windows.MessageBoxButton.OK;
				case MessageBoxButton.OKCancel: return System.Windows.MessageBoxButton.OKCancel;
				case MessageBoxButton.YesNoCancel: return System.Windows.MessageBoxButton.YesNoCancel;
				case MessageBoxButton.YesNo: return System.Windows.MessageBoxButton.YesNo;
				// Any button value not matched above falls back to Yes/No/Cancel.
				default: return System.Windows.MessageBoxButton.YesNoCancel;
			}
		}

		private System.Windows.MessageBoxImage ConvertImage( MessageBoxImage image )
		{
			switch ( image )
			{
				case MessageBoxImage.None: return System.Windows.MessageBoxImage.None;
				case MessageBoxImage.Error: return System.Windows.MessageBoxImage.Error;
				case MessageBoxImage.Question: return System.Windows.MessageBoxImage.Question;
				case MessageBoxImage.Warning: return System.Windows.MessageBoxImage.Warning;
				case MessageBoxImage.Information: return System.Windows.MessageBoxImage.Information;
				default:
					// Unmatched icon values fall back to the Stop icon.
					return System.Windows.MessageBoxImage.Stop;
			}
		}

		private MessageBoxResult ConvertVMResult( System.Windows.MessageBoxResult result )
		{
			switch ( result )
			{
				case System.Windows.MessageBoxResult.None: return MessageBoxResult.None;
				case System.Windows.MessageBoxResult.OK: return MessageBoxResult.OK;
				case System.Windows.MessageBoxResult.Cancel: return MessageBoxResult.Cancel;
				case System.Windows.MessageBoxResult.Yes: return MessageBoxResult.Yes;
				case System.Windows.MessageBoxResult.No: return MessageBoxResult.No;
				default:
					// WPF results not listed above are reported as None, the same as an explicit
					// None result.
					return MessageBoxResult.None;
			}
		}
	}
}
