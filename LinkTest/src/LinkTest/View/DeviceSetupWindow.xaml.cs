/*
 * Dialog window whose OK button reports acceptance back to whoever opened it.
 */
using System.Windows;
using System.Windows.Controls;

namespace LinkTest.View
{
    public partial class DeviceSetupWindow : Window
    {
        public DeviceSetupWindow()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns true to the caller; other ways of closing leave it not true.
            DialogResult = true;
            Close();
        }
    }
}
