/*
 * Code-behind for a simple about dialog: the constructor builds the XAML-defined layout and the OK
 * button handler closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Applications.Shared.View
{
	public partial class AboutWindow : Window
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AboutWindow()
		{
			InitializeComponent();
		}
		
		#region Eventhandler
		#region Clicks
		private void OKButton_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}
		#endregion Clicks
		#endregion Eventhandler
	}
}
