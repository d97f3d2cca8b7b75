/*
 * Code-behind for the about window: it loads the XAML content and closes the window when
 * ApplicationOnClick is raised.
 */
using System.Windows;

namespace Applications.Shared.View
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml.
    /// </summary>
    public partial class AboutWindow : Window
    {
        #region Constructor & Destructor
        public AboutWindow() 
        {
            InitializeComponent();
        }
        #endregion

        #region Private Methods
        private void ApplicationOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
