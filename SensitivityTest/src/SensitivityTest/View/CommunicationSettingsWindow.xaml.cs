using System.Windows;

namespace SensitivityTest.View
{
    /// <summary>
    /// Dialog for choosing the tester and the device under test; bound to CommunicationSettingsViewModel.
    /// </summary>
    public partial class CommunicationSettingsWindow : Window
    {
        public CommunicationSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
