/*
 * About dialog code-behind: builds the XAML-defined content and closes the window when its OK
 * button is clicked.
 */
#region Using statements

using System.Windows;

#endregion

namespace Applications.Shared.View
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
