namespace Attenuator {
	using System.IO;
	using System.Windows;
	using Applications.InterfaceSelection;
	using Applications.Shared.View;
	using Applications.Shared.ViewModel;
	using Attenuator.Model;
	using Attenuator.View;
	using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
	using Talralor.DotNETLibrary.Log;

	/// <summary>
	/// Starts the services, lets the user choose the tester, activates it and shows the main window.
	/// </summary>
	public partial class App : Application {
		/// <summary>
		/// Gets the log file that the logging writes to.
		/// </summary>
		public static string LogFile { get; private set; }

		private LogFileViewModel logFileViewModel;

		protected override void OnStartup(StartupEventArgs e) {
			base.OnStartup(e);

			// log every logger of the libraries through log4net into the log file
			LogManager.LogProvider = new Talralor.DotNETLibrary.Log.log4net.LogProvider();

			UiThread.Init();
			ServiceContainer.Instance.AddService<IMessageBoxService>(new MessageBoxService());
			ServiceContainer.Instance.AddService<IOpenFileService>(new OpenFileService());
			ServiceContainer.Instance.AddService<ISaveFileService>(new SaveFileService());

			Service.Init();
			LogFile = Path.Combine(Service.ApplicationDataFolderPath, "Attenuator.log");
			log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender {
				File = LogFile,
				Layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline%exception")
			};
			appender.ActivateOptions();
			log4net.Config.BasicConfigurator.Configure(appender);

			// choose the tester
			InterfaceSelectionViewModel interfaceSelection = new InterfaceSelectionViewModel();
			InterfaceSelectionWindow selectionWindow = new InterfaceSelectionWindow { DataContext = interfaceSelection };
			if (selectionWindow.ShowDialog() != true || interfaceSelection.Interface is null) {
				Shutdown();
				return;
			}

			Service.Activate((InterfaceHid)interfaceSelection.Interface.Interface);

			logFileViewModel = new LogFileViewModel();
			MainWindow = new MainWindow { DataContext = logFileViewModel };
			ShutdownMode = ShutdownMode.OnMainWindowClose;
			MainWindow.Show();
		}

		protected override void OnExit(ExitEventArgs e) {
			logFileViewModel?.Dispose();
			Service.Deactivate();
			base.OnExit(e);
		}
	}
}
