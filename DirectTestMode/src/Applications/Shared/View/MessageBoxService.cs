/*
 * Shows a modal WPF message box for view-model code that only knows its own button, image and
 * result enums. Show maps the requested buttons and image to their System.Windows counterparts,
 * calls MessageBox.Show, and maps the pressed button back to the view-model result enum. No state
 * is kept between calls.
 */
using Applications.Shared.ViewModel;

namespace Applications.Shared.View
{
	public class MessageBoxService : IMessageBoxService
	{
		public MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
		{
			System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(message, title, this.TranslateButtons(buttons), this.TranslateImage(image));
			return this.TranslateResult(result);
		}

		private System.Windows.MessageBoxButton TranslateButtons(MessageBoxButton buttons)
		{
			switch (buttons)
			{
			case MessageBoxButton.OK:
				return System.Windows.MessageBoxButton.OK;
			case MessageBoxButton.OKCancel:
				return System.Windows.MessageBoxButton.OKCancel;
			case MessageBoxButton.YesNoCancel:
				return System.Windows.MessageBoxButton.YesNoCancel;
			case MessageBoxButton.YesNo:
				return System.Windows.MessageBoxButton.YesNo;
			// Any button value not listed above falls back to Yes/No/Cancel rather than throwing.
			default:
				return System.Windows.MessageBoxButton.YesNoCancel;
			}
		}

		private System.Windows.MessageBoxImage TranslateImage(MessageBoxImage image)
		{
			switch (image)
			{
			case MessageBoxImage.None:
				return System.Windows.MessageBoxImage.None;
			case MessageBoxImage.Error:
				return System.Windows.MessageBoxImage.Error;
			case MessageBoxImage.Question:
				return System.Windows.MessageBoxImage.Question;
			case MessageBoxImage.Warning:
				return System.Windows.MessageBoxImage.Warning;
			case MessageBoxImage.Information:
				return System.Windows.MessageBoxImage.Information;
			// Any image value not listed above is shown with the error icon.
			default:
				return System.Windows.MessageBoxImage.Error;
			}
		}

		private MessageBoxResult TranslateResult(System.Windows.MessageBoxResult result)
		{
			switch (result)
			{
			case System.Windows.MessageBoxResult.None:
				return MessageBoxResult.None;
			case System.Windows.MessageBoxResult.OK:
				return MessageBoxResult.OK;
			case System.Windows.MessageBoxResult.Cancel:
				return MessageBoxResult.Cancel;
			case System.Windows.MessageBoxResult.Yes:
				return MessageBoxResult.Yes;
			case System.Windows.MessageBoxResult.No:
				return MessageBoxResult.No;
			// Any result without a case above is reported as None, the same value as a box closed
			// with no choice.
			default:
				return MessageBoxResult.None;
			}
		}
	}
}
