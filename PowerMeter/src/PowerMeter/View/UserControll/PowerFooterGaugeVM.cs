/*
 * View model for a footer gauge that shows the latest power level reported by
 * Service.TesterControl, with two commands for viewing the application log file. The constructor
 * subscribes to TesterControl.PowerMeterUpdate, so Service.Activate must have run first. Dispose
 * unsubscribes, which needs TesterControl to still be set, so it must run before
 * Service.Deactivate. Each update is passed to the main thread and then goes through
 * UpdatePowerLevel, which sets both properties and raises their change notifications.
 */
using System;
using System.Windows.Input;

using Applications.Shared.View;
using Applications.Shared.ViewModel;
using Applications.Shared.Model.PowerMeter;
using PowerMeter.Model;

namespace PowerMeter.View.UserControll
{
    class PowerFooterGaugeVM : ViewModelBase, IDisposable
    {

        #region Public properties

        private string _PowerLevelText;
        public string PowerLevelText
        {
            get { return _PowerLevelText; }
            // Private setters raise no notification; UpdatePowerLevel raises it after it has set
            // both values.
            private set { _PowerLevelText = value; }
        }

        private decimal _PowerLevel;
        public decimal PowerLevel
        {
            get { return _PowerLevel; }
            private set { _PowerLevel = value; }
        }

        private ICommand _CommandOpenLogFileEditor;
        public ICommand CommandOpenLogFileEditor
        {
            get { return _CommandOpenLogFileEditor; }
            private set { _CommandOpenLogFileEditor = value; }
        }

        private ICommand _CommandOpenLogFilePowerShell;
        public ICommand CommandOpenLogFilePowerShell
        {
            get { return _CommandOpenLogFilePowerShell; }
            private set { _CommandOpenLogFilePowerShell = value; }
        }

        #endregion


        public PowerFooterGaugeVM()
        {
            // Both commands can always execute, and both ignore their parameter.
            CommandOpenLogFileEditor = new RelayCommand((parameter) => CommandOpenLogFileEditor_Execute(), (parameter) => true);
            CommandOpenLogFilePowerShell = new RelayCommand((parameter) => CommandOpenLogFilePowerShell_Execute(), (parameter) => true);

            Service.TesterControl.PowerMeterUpdate += TesterControl_PowerMeterUpdate;
            // The gauge shows zero until the first update arrives.
            UpdatePowerLevel(0);
        }

        private void UpdatePowerLevel(decimal powerLevel)
        {
            PowerLevel = powerLevel;

            string levelText = string.Format(Language.Strings.CommonValueWithUnit_Text, PowerLevel);
            // Padded on the left to at least 10 characters so the value stays right-aligned. For
            // example, a 4-character text gets 6 leading spaces, while text of 10 or more
            // characters is left unchanged.
            PowerLevelText = levelText.PadLeft(10);

            RaisePropertyChanged(nameof(PowerLevelText));
            RaisePropertyChanged(nameof(PowerLevel));
        }

        private void CommandOpenLogFileEditor_Execute()
        {
            try
            {
                string fileName = App.LogFile;

                // A null log path becomes empty, so Process.Start throws and the error box below
                // is shown.
                if (fileName == null)
                {
                    fileName = "";
                }

                // With UseShellExecute set, the file opens in the program associated with its type
                // instead of being run directly.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // error message
                IMessageBoxService msg =
                    ServiceContainer.Instance.GetService<IMessageBoxService>();

                // If no message box service is registered, the failure is dropped without any
                // message.
                if (msg != null)
                {
                    msg.Show(Language.Strings.ErrorMessage_OpenLogFile_Text, Language.Strings.ErrorMessage_OpenLogFile_Caption,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        private void CommandOpenLogFilePowerShell_Execute()
        {
            try
            {

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();


                // Single quotes in the path are doubled to escape them inside the PowerShell
                // single-quoted string. Get-Content -Wait keeps printing new lines as the file
                // grows.
                startInfo.Arguments = @"& { Get-Content -Wait '" + (App.LogFile ?? "").Replace("'", "''") + "' }";
                startInfo.FileName = @"powershell.exe";

                System.Diagnostics.Process process = new System.Diagnostics.Process { StartInfo = startInfo };
                process.Start();

            }
            catch (Exception)
            {
                // error message
                IMessageBoxService msg =
                    ServiceContainer.Instance.GetService<IMessageBoxService>();

                if (msg != null)
                {
                    msg.Show(Language.Strings.ErrorMessage_OpenLogFile_Text, Language.Strings.ErrorMessage_OpenLogFile_Caption,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void TesterControl_PowerMeterUpdate(object sender, PowerMeterUpdateEventArgs e)
        {
            // The update is passed to the main thread so the bound properties change there.
            UiThread.InvokedOnMainThread(() => UpdatePowerLevel(e.Level));
        }

        public void Dispose()
        {
            // Removes the handler so TesterControl no longer holds a reference to this instance.
            Service.TesterControl.PowerMeterUpdate -= TesterControl_PowerMeterUpdate;
        }
    }
}
