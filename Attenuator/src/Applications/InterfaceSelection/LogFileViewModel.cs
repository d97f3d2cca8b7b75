namespace Applications.InterfaceSelection {
	using System;
	using System.Diagnostics;
	using System.Windows.Input;
	using Applications.Shared.Model;
	using Applications.Shared.ViewModel;
	using Attenuator;

	/// <summary>
	/// The view model for the attenuation and the log file.
	/// </summary>
	internal class LogFileViewModel : ViewModelBase, IDisposable {
		private decimal attenuation;
		private ICommand commandOpenLogFileEditor;
		private ICommand commandOpenLogFilePowerShell;

		/// <summary>
		/// Gets or sets the attenuation.
		/// </summary>
		public decimal Attenuation {
			get {
				return attenuation;
			}
			// Every assignment, even of an unchanged value, is sent to the device.
			// Service.Activate must run first, since TesterControl is null until then.
			set {
				attenuation = value;
				RaisePropertyChanged(nameof(Attenuation));

				// set the attenuation
				Attenuator.Model.Service.TesterControl.SetAttenuation(attenuation);
			}
		}

		/// <summary>
		/// Gets or sets the command for opening the log file.
		/// </summary>
		public ICommand CommandOpenLogFileEditor {
			get {
				return commandOpenLogFileEditor;
			}
			private set {
				commandOpenLogFileEditor = value;
			}
		}

		/// <summary>
		/// Gets or sets the command for opening the terminal in the log file folder.
		/// </summary>
		public ICommand CommandOpenLogFilePowerShell {
			get {
				return commandOpenLogFilePowerShell;
			}
			private set {
				commandOpenLogFilePowerShell = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the LogFileViewModel class.
		/// </summary>
		public LogFileViewModel() {
			CommandOpenLogFileEditor = new RelayCommand(obj => OpenLogFileEditor(), obj => 1 == 1);
			// The device is reset to 0 dB directly, not through the property. The field already
			// defaults to 0, so view and device agree without a change notification.
			CommandOpenLogFilePowerShell = new RelayCommand(obj => OpenLogFilePowerShell(), obj => 1 == 1);

			// set the initial attenuation to 0 dB
			Attenuator.Model.Service.TesterControl.SetAttenuation(new Decimal(0));
		}

		/// <summary>
		/// Opens the log file in the editor.
		/// </summary>
		private void OpenLogFileEditor() {
			try {
				String logFile = App.LogFile;
				// A null path becomes empty, which makes Process.Start throw and so shows the
				// error message.
				if (!(logFile is not null)) {
					logFile = "";
				}
				// With shell execution, which .NET no longer takes by default, the file opens in the
				// program associated with its extension.
				_ = Process.Start(new ProcessStartInfo(logFile) { UseShellExecute = true });
			} catch (Exception) {
				IMessageBoxService messageBoxService = ServiceContainer.Instance.GetService<IMessageBoxService>();
				if (messageBoxService is not null) {
					_ = messageBoxService.Show("Failed to open log file editor:",
						"Error opening log file editor", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Opens the terminal in the log file folder.
		/// </summary>
		private void OpenLogFilePowerShell() {
			// Single quotes are doubled so the path stays one PowerShell literal string, e.g. a'b
			// becomes 'a''b'. -LiteralPath keeps [ and ] from acting as wildcards.
			try {
				// create the process start info instance
				ProcessStartInfo startInfo = new ProcessStartInfo {

					// set the name of the executable
					FileName = "powershell.exe",

					// set the command line
					Arguments = "-NoExit -Command Set-Location -LiteralPath '" + (App.LogFile is null ? "" : System.IO.Path.GetDirectoryName(App.LogFile) ?? "").Replace("'", "''") + "'"
				};

				// create the process instance
				Process process = new Process {

					// set the process start info instance
					StartInfo = startInfo
				};

				// run the process
				_ = process.Start();
			} catch (Exception) {
				IMessageBoxService messageBoxService = ServiceContainer.Instance.GetService<IMessageBoxService>();
				if (messageBoxService is not null) {
					_ = messageBoxService.Show("Failed to open terminal:",
						"Error opening terminal", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Disposes all ressources of this instance.
		/// </summary>
		public void Dispose() {
		}
	}
}
