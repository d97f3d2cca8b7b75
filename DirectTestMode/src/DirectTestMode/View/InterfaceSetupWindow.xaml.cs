using System.Windows;

namespace DirectTestMode.View
{
    /// <summary>
    /// Dialog for choosing the interface and its settings; bound to InterfaceSetupViewModel.
    /// </summary>
    public partial class InterfaceSetupWindow : Window
    {
        public InterfaceSetupWindow()
        {
            InitializeComponent();
        }
    }
}
