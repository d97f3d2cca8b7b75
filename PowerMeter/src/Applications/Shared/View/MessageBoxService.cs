/*
 * Implements the view-model message box abstraction on top of the WPF MessageBox. Show converts
 * the view-model button and image enums to their WPF counterparts, displays the modal box, and
 * converts the clicked result back. Each converter maps matching members one to one and returns a
 * fixed fallback for any value its switch does not list.
 */
using System.Windows;
using Applications.Shared.ViewModel;

namespace Applications.Shared.View
{
	public class MessageBoxService : IMessageBoxService
	{
		public ViewModel.MessageBoxResult Show(string message, string title, ViewModel.MessageBoxButton buttons,
			ViewModel.MessageBoxImage image)
		{
			// MessageBox.Show blocks until the user dismisses the box, so the result is available
			// only after that.
			return ConvertMessageBoxResult(MessageBox.Show(message, title, ConvertMessageBoxButtons(buttons),
				ConvertMessageBoxImage(image)));
		}

		private System.Windows.MessageBoxButton ConvertMessageBoxButtons(ViewModel.MessageBoxButton buttons)
		{
			switch (buttons)
			{
				case ViewModel.MessageBoxButton.OK:
					return System.Windows.MessageBoxButton.OK;

				case ViewModel.MessageBoxButton.OKCancel:
					return System.Windows.MessageBoxButton.OKCancel;

				case ViewModel.MessageBoxButton.YesNoCancel:
					return System.Windows.MessageBoxButton.YesNoCancel;

				case ViewModel.MessageBoxButton.YesNo:
					return System.Windows.MessageBoxButton.YesNo;
			}

			// Button values not listed above fall back to Yes, No and Cancel.
			return System.Windows.MessageBoxButton.YesNoCancel;
		}

		private System.Windows.MessageBoxImage ConvertMessageBoxImage(ViewModel.MessageBoxImage image)
		{
			switch (image)
			{
				case ViewModel.MessageBoxImage.None:
					return System.Windows.MessageBoxImage.None;

				case ViewModel.MessageBoxImage.Warning:
					return System.Windows.MessageBoxImage.Warning;

				case ViewModel.MessageBoxImage.Error:
					return System.Windows.MessageBoxImage.Error;

				case ViewModel.MessageBoxImage.Question:
					return System.Windows.MessageBoxImage.Question;

				case ViewModel.MessageBoxImage.Information:
					return System.Windows.MessageBoxImage.Information;
			}

			// Image values not listed above are shown with the error icon.
			return System.Windows.MessageBoxImage.Error;
		}

		private ViewModel.MessageBoxResult ConvertMessageBoxResult(System.Windows.MessageBoxResult result)
		{
			switch (result)
			{
				case System.Windows.MessageBoxResult.None:
					return ViewModel.MessageBoxResult.None;

				case System.Windows.MessageBoxResult.OK:
					return ViewModel.MessageBoxResult.OK;

				case System.Windows.MessageBoxResult.Cancel:
					return ViewModel.MessageBoxResult.Cancel;

				case System.Windows.MessageBoxResult.Yes:
					return ViewModel.MessageBoxResult.Yes;

				case System.Windows.MessageBoxResult.No:
					return ViewModel.MessageBoxResult.No;
			}

			// Any other WPF result, for example one not covered by the switch, is reported as
			// None.
			return ViewModel.MessageBoxResult.None;
		}
	}
}
