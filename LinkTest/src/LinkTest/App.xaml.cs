namespace LinkTest
{
    using System.Windows;
    using Applications.Shared.View;
    using Applications.Shared.ViewModel;
    using LinkTest.Model;
    using LinkTest.View;
    using LinkTest.ViewModel;
    using Talralor.DotNETLibrary.Log;

    /// <summary>
    /// Starts the services, lets the user choose the interface, the dongle and its settings,
    /// activates that dongle's stack and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private MainWindowViewModel mainWindowViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // log every logger of the libraries through log4net (MainWindow adds the console appender)
            LogManager.LogProvider = new Talralor.DotNETLibrary.Log.log4net.LogProvider();

            UiThread.Init();
            ServiceContainer.Instance.AddService<IMessageBoxService>(new MessageBoxService());
            ServiceContainer.Instance.AddService<IOpenFileService>(new OpenFileService());
            ServiceContainer.Instance.AddService<ISaveFileService>(new SaveFileService());

            Service.Init();

            // choose the interface, the dongle type and the serial settings
            ConnectionSettingViewModel connectionSetting = new ConnectionSettingViewModel();
            CommunicationSetupWindow communicationSetupWindow = new CommunicationSetupWindow { DataContext = connectionSetting };
            if (communicationSetupWindow.ShowDialog() != true || connectionSetting.Interface == null)
            {
                Shutdown();
                return;
            }

            // the device settings of that interface
            DeviceSetupWindow deviceSetupWindow = new DeviceSetupWindow { DataContext = Service.Configuration.InterfaceSettings };
            if (deviceSetupWindow.ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            InterfaceSettings settings = Service.Configuration.InterfaceSettings;
            Service.Activate(settings.DongleType, connectionSetting.Interface.Interface, settings);
            connectionSetting.Dispose();

            mainWindowViewModel = new MainWindowViewModel(Service.PeripheralManager);
            MainWindow = new MainWindow { DataContext = mainWindowViewModel };
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (mainWindowViewModel != null)
                mainWindowViewModel.Dispose();
            Service.Deactivate();
            base.OnExit(e);
        }
    }
}
