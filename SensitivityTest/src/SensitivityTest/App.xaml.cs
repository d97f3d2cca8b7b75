using System.IO;
using System.Windows;

using Talralor.DotNETLibrary.Log;

using Applications.Shared.View;
using Applications.Shared.ViewModel;
using App.EmbeddedResources;
using SensitivityTest.Model;
using SensitivityTest.View;

namespace SensitivityTest
{
    /// <summary>
    /// Starts the services, lets the user choose the tester and the device under test, activates them and shows the
    /// main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets the log file that the logging writes to.
        /// </summary>
        public static string LogFile { get; private set; }

        private SensitivityTestViewModel sensitivityTestViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // log every logger of the libraries through log4net into the log file
            LogManager.LogProvider = new Talralor.DotNETLibrary.Log.log4net.LogProvider();

            UiThread.Init();
            ServiceContainer.Instance.AddService<IMessageBoxService>(new MessageBoxService());
            ServiceContainer.Instance.AddService<IOpenFileService>(new OpenFileService());
            ServiceContainer.Instance.AddService<ISaveFileService>(new SaveFileService());

            Service.Init();
            LogFile = Path.Combine(Service.ApplicationDataFolderPath, "SensitivityTest.log");
            log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender
            {
                File = LogFile,
                Layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline%exception")
            };
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);

            // choose the tester and the device under test
            CommunicationSettingsViewModel communicationSettings = new CommunicationSettingsViewModel();
            CommunicationSettingsWindow settingsWindow = new CommunicationSettingsWindow { DataContext = communicationSettings };
            if (settingsWindow.ShowDialog() != true || communicationSettings.TesterInterface == null || communicationSettings.DutInterface == null)
            {
                Shutdown();
                return;
            }

            Service.Activate(communicationSettings.TesterInterface.Interface, communicationSettings.DutInterface.Interface, Service.Configuration.DutInterfaceSettings);

            sensitivityTestViewModel = new SensitivityTestViewModel();
            MainWindow = new MainWindow { DataContext = sensitivityTestViewModel };
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            sensitivityTestViewModel?.Dispose();
            Service.Deactivate();
            base.OnExit(e);
        }
    }
}
