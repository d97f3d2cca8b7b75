/*
 * Window whose constructor builds the layout declared in its XAML markup.
 */
using System.Windows;

namespace PowerMeter.View
{
    public partial class SelectDeviceWindow : Window
    {
        public SelectDeviceWindow()
        {
            // Without this call, the controls declared in XAML are never created.
            this.InitializeComponent();
        }


    }
}
