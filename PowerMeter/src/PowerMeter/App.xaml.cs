using System.IO;
using System.Windows;

using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;

using Applications.Shared.View;
using Applications.Shared.ViewModel;
using PowerMeter.Model;
using PowerMeter.View;
using PowerMeter.View.UserControll;

namespace PowerMeter
{
    /// <summary>
    /// Starts the services, lets the user choose the tester, activates it and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Path separator put after the application's folder name.
        /// </summary>
        public const string AppBackslash = @"\";

        /// <summary>
        /// The application's folder below the common data folders, with its leading separator.
        /// </summary>
        public const string AppNameOrVendor = AppBackslash + "PowerMeter";

        /// <summary>
        /// Gets the log file that the logging writes to.
        /// </summary>
        public static string LogFile { get; private set; }

        private PowerFooterGaugeVM _powerFooterGauge;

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
            LogFile = Path.Combine(Service.ApplicationDataFolderPath, "PowerMeter.log");
            log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender
            {
                File = LogFile,
                Layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline%exception")
            };
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);

            // choose the tester
            InterfaceViewModel interfaceViewModel = new InterfaceViewModel();
            SelectDeviceWindow selectDeviceWindow = new SelectDeviceWindow { DataContext = interfaceViewModel };
            if (selectDeviceWindow.ShowDialog() != true || interfaceViewModel.Interface == null)
            {
                Shutdown();
                return;
            }

            Service.Activate((InterfaceHid)interfaceViewModel.Interface.Interface);

            _powerFooterGauge = new PowerFooterGaugeVM();
            MainWindow = new MainWindow { DataContext = _powerFooterGauge };
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // the gauge lets go of the tester control before the services are torn down
            _powerFooterGauge?.Dispose();
            Service.Deactivate();
            base.OnExit(e);
        }
    }
}
