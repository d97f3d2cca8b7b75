/*
 * Code-behind for a WPF window; its only logic loads the XAML-defined content via
 * InitializeComponent.
 */
using Applications.Shared.Model;
using Talralor.DotNETLibrary.Log;
using System.Windows;
using System.Windows.Controls;

namespace LinkTest.View
{
    public partial class CommunicationSetupWindow : Window
    {
        public CommunicationSetupWindow()
        {
            InitializeComponent();
        }
    }
}
