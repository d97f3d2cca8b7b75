using System.Windows;
using Applications.Shared.View;
using Applications.Shared.ViewModel;

namespace DirectTestMode.View
{
    /// <summary>
    /// Main window; bound to DirectTestModeViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow window = new AboutWindow
            {
                Owner = this,
                DataContext = new AboutWindowViewModel(Title)
            };
            window.ShowDialog();
        }
    }
}
