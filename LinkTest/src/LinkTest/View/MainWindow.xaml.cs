/*
 * Hosts the application's main window. The constructor loads the XAML, sends log4net output to the
 * console with a simple layout, and sets the title from a resource string plus the text for the
 * current service interface. The Exit command handlers and the IExitService Exit method close the
 * window, and About_Click shows a modal about dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using log4net.Config;
using log4net.Core;
using DirectTestModeApp.Properties;
using LinkTest.Model;
using LinkTest.ViewModel;
using Applications.Shared.View;
using Applications.Shared.ViewModel;

namespace LinkTest.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IExitService
    {
        public MainWindow()
        {
            InitializeComponent();

            // Also initialize the logging framework
            log4net.Layout.SimpleLayout layout = new log4net.Layout.SimpleLayout();
            log4net.Appender.ConsoleAppender appender = new log4net.Appender.ConsoleAppender();
            appender.Layout = layout;
            BasicConfigurator.Configure(appender);

            try
            {
                // If building the title throws, the window opens with the title that
                // InitializeComponent set from the XAML.
                Title = DirectTestModeApp.Properties.Resources.TITLE + SharedUtility.GetText(Service.Interface);
            }
            catch (Exception)
            {
                // continue to open main window with default title
            }

        }

        private void ExitCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Exit is always available.
            e.CanExecute = true;
        }

        private void ExitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow window = new AboutWindow();

            // The owner keeps the dialog above this window, and ShowDialog blocks until it closes.
            window.Owner = this;
            window.DataContext = new AboutWindowViewModel(Settings.Default.APP_ROOT_DIR);
            window.ShowDialog();
        }

        #region IExitService Members

        public void Exit()
        {
            Close();
        }

        #endregion
    }
}
