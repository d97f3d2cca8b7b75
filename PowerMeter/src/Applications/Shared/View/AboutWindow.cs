/*
 * Code-behind for the about dialog, which builds the XAML-defined window and closes it from the
 * exit click handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Applications.Shared.View
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			InitializeComponent();
		}

		private void ExitClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
