using System.IO;
using System.Windows;

using Talralor.DotNETLibrary.Log;

using Applications.Shared.View;
using Applications.Shared.ViewModel;
using App.Interfaces;
using DirectTestMode.Model;
using DirectTestMode.View;

namespace DirectTestMode
{
    /// <summary>
    /// Starts the services, lets the user set up the device's interface, activates it and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets the log file that the logging writes to.
        /// </summary>
        public static string LogFile { get; private set; }

        private DirectTestModeViewModel directTestModeViewModel;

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
            LogFile = Path.Combine(Service.ApplicationDataFolderPath, "DirectTestMode.log");
            log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender
            {
                File = LogFile,
                Layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline%exception")
            };
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);

            // choose the interface and its settings
            InterfaceSetupViewModel interfaceSetup = new InterfaceSetupViewModel();
            InterfaceSetupWindow setupWindow = new InterfaceSetupWindow { DataContext = interfaceSetup };
            if (setupWindow.ShowDialog() != true || interfaceSetup.Interface == null)
            {
                Shutdown();
                return;
            }

            Service.Activate(interfaceSetup.Interface.Interface, Service.Configuration.InterfaceSettings);

            directTestModeViewModel = new DirectTestModeViewModel();
            MainWindow = new MainWindow { DataContext = directTestModeViewModel };
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            directTestModeViewModel?.Dispose();
            Service.Deactivate();
            base.OnExit(e);
        }
    }
}
