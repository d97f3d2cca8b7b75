using System.Windows;

using Applications.Shared.View;
using Applications.Shared.ViewModel;

namespace PowerMeter.View
{
    /// <summary>
    /// Main window; hosts the power footer gauge (PowerFooterGaugeVM).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow window = new AboutWindow
            {
                Owner = this,
                DataContext = new AboutWindowViewModel(this.Title)
            };
            window.ShowDialog();
        }
    }
}
