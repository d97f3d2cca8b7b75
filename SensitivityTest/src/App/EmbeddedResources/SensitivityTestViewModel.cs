/*
 * Backs a WPF sensitivity-test screen. The constructor fills the option lists and picks their
 * defaults, and the start command passes the chosen settings to Service.TestControl.Start.
 * Starting subscribes to the TestUpdate and TestComplete events, switches the visibility flags to
 * the running state, and rebuilds the chart with one Rx and one Tx line per channel, registered in
 * chartLineMapping. Each update is marshalled to the UI thread, finds its line by direction and
 * channel, and appends an attenuation/PER point. Completion unsubscribes both handlers and
 * restores the idle flags, and two further commands open the log file or a PowerShell window in
 * its folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Applications.Shared.View;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using SensitivityTest.Model;
using SensitivityTest.ViewModel;
using DirectTestMode.ViewModel;

namespace App.EmbeddedResources
{
    internal class SensitivityTestViewModel : Applications.Shared.ViewModel.ViewModelBase, IDisposable
    {
        #region Member variables

        /// <summary>
        /// Maps a (direction, channel) pair to the chart line built for it when a test starts. Only
        /// Rx and Tx keys are ever added, never RxTx, so update events have to carry one of those
        /// two directions. The map is cleared together with Chart on every start.
        /// </summary>
        private readonly Dictionary<Tuple<Direction, int>, LineSeries> chartLineMapping;

        #endregion

        #region Auto Properties

        public ICommand CommandTestStart { get; private set; }
        public ICommand CommandTestStop { get; private set; }

        public int StartChannel { get; set; }
        public int EndChannel { get; set; }

        public List<BitPatternItem> BitPatternList { get; } = new List<BitPatternItem>();

        public BitPatternItem BitPattern { get; set; }

        public List<LengthItem> LengthList { get; } = new List<LengthItem>();

        public LengthItem Length { get; set; }

        public List<PhyItem> PhyList { get; } = new List<PhyItem>();

        public PhyItem Phy { get; set; }

        public decimal AttenuationStart { get; set; }
        public decimal AttenuationEnd { get; set; }
        /// <summary>
        /// Fixed bounds of 0 to 90 exposed for binding; nothing in this class checks
        /// AttenuationStart or AttenuationEnd against them.
        /// </summary>
        public decimal AttenuationMin => decimal.Zero;
        public decimal AttenuationMax => new decimal(90);

        public List<AttenuationStepItem> AttenuationStepList { get; } = new List<AttenuationStepItem>();

        public AttenuationStepItem AttenuationStep { get; set; }

        public List<DirectionItem> DirectionList { get; } = new List<DirectionItem>();

        public DirectionItem Direction { get; set; }

        public List<DurationItem> DurationList { get; } = new List<DurationItem>();

        public DurationItem Duration { get; set; }

        /// <summary>
        /// These flags have private setters and raise PropertyChanged by hand. They are switched
        /// together by the start and completion handlers.
        /// </summary>
        public Visibility IdleVisibility { get; private set; }
        public Visibility RunningVisibility { get; private set; }
        public Visibility RxResultVisibility { get; private set; }
        public bool IdleEnabled { get; private set; }

        /// <summary>
        /// The X axis range is copied from AttenuationStart and AttenuationEnd on each start, so
        /// the axis spans exactly the sweep being run.
        /// </summary>
        public decimal ChartMinX { get; private set; }
        public decimal ChartMaxX { get; private set; }

        public SeriesCollection Chart { get; private set; }

        public ICommand CommandOpenLogFileEditor { get; private set; }
        public ICommand CommandOpenLogFilePowerShell { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Each option list is filled here and its default is picked with List.Find, which returns
        /// the first match in list order or null.
        /// </summary>
        public SensitivityTestViewModel()
        {
            StartChannel = 0;
            EndChannel = 0;
            ChartMinX = 25;
            AttenuationStart = 25;
            AttenuationEnd = 40;
            ChartMaxX = 40;

            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.Pseudorandom));
            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.Alternating11110000));
            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.Alternating01));
            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.Alternating00001111));
            BitPattern = BitPatternList.Find(item => item.BitPattern == Talralor.Bluetooth.DirectTestMode.BitPattern.Pseudorandom);

            int lastPayloadLength;
            // Specifications below V1_1 offer payload lengths 1 to 19 and later ones 1 to 37.
            // Since 19 lies in both ranges, the default length of 19 below is always found.
            if (Service.Configuration.DutInterfaceSettings.Specification < Talralor.Bluetooth.DirectTestMode.Specification.V1_1)
                lastPayloadLength = 19;
            else
                lastPayloadLength = 37;
            for (int payloadLength = 1; payloadLength <= lastPayloadLength; payloadLength += 1)
                LengthList.Add(new LengthItem(payloadLength));
            Length = LengthList.Find(item => item.Length == 19);


            // All four PHYs are offered when IsDesignMode is true or the configured specification
            // is V3_0 or later; otherwise only LE1MBitsS1s1. That PHY is in both lists, so the
            // default pick below always succeeds.
            if (IsDesignMode() || Service.Configuration.DutInterfaceSettings.Specification >= Talralor.Bluetooth.DirectTestMode.Specification.V3_0)
            {
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.CodedS8));
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.CodedS2));
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.LE1MBitsS1s1));
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.LE2MBitsS1s));
            }
            else
            {
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.LE1MBitsS1s1));
            }
            Phy = PhyList.Find(item => item.Phy == Talralor.Bluetooth.DirectTestMode.Phy.LE1MBitsS1s1);

            AttenuationStepList.Add(new AttenuationStepItem(0.10m));
            AttenuationStepList.Add(new AttenuationStepItem(0.40m));
            AttenuationStepList.Add(new AttenuationStepItem(0.5m));
            AttenuationStepList.Add(new AttenuationStepItem(5.0m));
            AttenuationStepList.Add(new AttenuationStepItem(4.0m));
            AttenuationStepList.Add(new AttenuationStepItem(10.0m));
            // Find walks the list in insertion order, so the first step that is at least 0.5 is
            // the 0.5 entry itself.
            AttenuationStep = AttenuationStepList.Find(item => item.Step >= new decimal(0.5));

            DirectionList.Add(new DirectionItem(SensitivityTest.Model.Direction.Rx));
            DirectionList.Add(new DirectionItem(SensitivityTest.Model.Direction.Tx));
            DirectionList.Add(new DirectionItem(SensitivityTest.Model.Direction.RxTx));
            Direction = DirectionList.Find(item => item.Direction == SensitivityTest.Model.Direction.RxTx);

            DurationList.Add(new DurationItem(30));
            DurationList.Add(new DurationItem(60));
            DurationList.Add(new DurationItem(120));
            DurationList.Add(new DurationItem(180));
            DurationList.Add(new DurationItem(300));
            DurationList.Add(new DurationItem(600));
            DurationList.Add(new DurationItem(900));
            DurationList.Add(new DurationItem(1800));
            DurationList.Add(new DurationItem(3600));
            DurationList.Add(new DurationItem(7200));
            DurationList.Add(new DurationItem(14400));
            DurationList.Add(new DurationItem(28800));
            DurationList.Add(new DurationItem(57600));
            // The first duration of at least 180 in list order is the 180 entry.
            Duration = DurationList.Find(item => item.Duration >= 180);

            IdleVisibility = Visibility.Visible;
            RunningVisibility = Visibility.Collapsed;
            RxResultVisibility = Visibility.Hidden;
            IdleEnabled = true;

            // Both test commands pass a can-execute delegate that always returns true, so enabling
            // in the view depends on IdleEnabled bindings rather than on the commands.
            CommandTestStart = new Applications.Shared.ViewModel.RelayCommand(parameter => CommandTestStart_Executed(), parameter => true);
            CommandTestStop = new Applications.Shared.ViewModel.RelayCommand(parameter => CommandTestStop_Executed(), parameter => true);
            // The chart starts with a single empty line; the first start clears it before adding
            // the per-channel lines.
            Chart = new SeriesCollection {
                new LineSeries()
            };
            chartLineMapping = new Dictionary<Tuple<Direction, int>, LineSeries>();

            CommandOpenLogFileEditor = new Applications.Shared.ViewModel.RelayCommand(parameter => OpenLogFileEditor_Executed(), parameter => true);
            CommandOpenLogFilePowerShell = new Applications.Shared.ViewModel.RelayCommand(parameter => OpenLogFilePowerShell_Executed(), parameter => true);
        }

        #endregion

        #region Private functions

        private void OpenLogFileEditor_Executed()
        {
            try
            {
                // Opens the log file with the program the shell associates with it. A null LogFile
                // becomes an empty path, and any exception is shown through the message box
                // service only if one is registered.
                Process.Start(new ProcessStartInfo(SensitivityTest.App.LogFile ?? "") { UseShellExecute = true });
            }
            catch (Exception)
            {
                Applications.Shared.ViewModel.ServiceContainer.Instance.GetService<Applications.Shared.ViewModel.IMessageBoxService>()?.Show("Could not open the log file.", "Error", Applications.Shared.ViewModel.MessageBoxButton.OK, Applications.Shared.ViewModel.MessageBoxImage.Error);
            }
        }

        private void OpenLogFilePowerShell_Executed()
        {
            try
            {
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
                // Builds arguments of the form -NoExit -Command "cd '<folder>'". Single quotes in
                // the folder are doubled because the folder sits inside a PowerShell single-quoted
                // string, so a folder named a'b becomes 'a''b'. A null directory name turns into
                // an empty string.
                processStartInfo.Arguments = "-NoExit -Command " + '"' + "cd " + "'" + (System.IO.Path.GetDirectoryName(SensitivityTest.App.LogFile ?? "") ?? "").Replace("'", "''") + "'" + '"';
                processStartInfo.FileName = "powershell.exe";
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo = processStartInfo;
                process.Start();
            }
            catch (Exception)
            {
                Applications.Shared.ViewModel.ServiceContainer.Instance.GetService<Applications.Shared.ViewModel.IMessageBoxService>()?.Show("Could not start powershell.exe.", "Error", Applications.Shared.ViewModel.MessageBoxButton.OK, Applications.Shared.ViewModel.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns true whenever the current Application is not a SensitivityTest.App, including
        /// when Application.Current is null.
        /// </summary>
        private static bool IsDesignMode() => !(System.Windows.Application.Current is SensitivityTest.App);

        private void CommandTestStart_Executed()
        {
            // Channels are read once into locals, so Start and the chart loop below work on the
            // same range even if the bound properties change meanwhile.
            var startChannel = StartChannel;
            var endChannel = EndChannel;
            // Handlers are attached before Start so events raised during or right after the call
            // reach them. They are detached again in CommandTestComplete_Executed.
            Service.TestControl.TestUpdate += CommandTestUpdate_Executed;
            Service.TestControl.TestComplete += CommandTestComplete_Executed;
            Service.TestControl.Start(startChannel, endChannel, Length.Length, BitPattern.BitPattern, Phy.Phy,
                AttenuationStart, AttenuationEnd, AttenuationStep.Step, Direction.Direction, Duration.Duration);

            IdleVisibility = Visibility.Collapsed;
            RunningVisibility = Visibility.Visible;
            RxResultVisibility = Visibility.Visible;
            IdleEnabled = false;
            RaisePropertyChanged("IdleVisibility");
            RaisePropertyChanged("RunningVisibility");
            RaisePropertyChanged("RxResultVisibility");
            RaisePropertyChanged("IdleEnabled");

            ChartMinX = AttenuationStart;
            ChartMaxX = AttenuationEnd;
            RaisePropertyChanged("ChartMinX");
            RaisePropertyChanged("ChartMaxX");

            // Rebuilds the chart from scratch for the new channel range. For example, channels 37
            // to 39 give six lines in the order Rx 37, Tx 37, Rx 38, Tx 38, Rx 39, Tx 39. An end
            // below the start adds no lines at all.
            Chart.Clear();
            chartLineMapping.Clear();
            for (var channel = startChannel; channel <= endChannel; channel += 1)
            {
                var rxLine = new LineSeries
                {
                    Title = string.Format("Rx channel {0}", channel),
                    Values = new ChartValues<ObservablePoint>(),
                    LabelPoint = point => string.Format("{0}", point.Y)
                };
                chartLineMapping.Add(new Tuple<Direction, int>(SensitivityTest.Model.Direction.Rx, channel), rxLine);
                Chart.Add(rxLine);

                var txLine = new LineSeries
                {
                    Title = string.Format("Tx channel {0}", channel),
                    Values = new ChartValues<ObservablePoint>(),
                    LabelPoint = point => string.Format("{0}", point.Y)
                };
                chartLineMapping.Add(new Tuple<Direction, int>(SensitivityTest.Model.Direction.Tx, channel), txLine);
                Chart.Add(txLine);
            }
            RaisePropertyChanged("Chart");
        }

        private void CommandTestUpdate_Executed(object sender, TestUpdateEventArgs testUpdateEventArgs)
        {
            UiThread.InvokedOnMainThread(() =>
            {
                // Runs on the UI thread because the chart values and PropertyChanged are bound to
                // WPF controls. The point's X is the attenuation converted to double and its Y is
                // the reported PER, so each line plots PER against attenuation for one direction
                // and channel.
                var line = chartLineMapping[new Tuple<Direction, int>(testUpdateEventArgs.Setup.Direction, testUpdateEventArgs.Setup.Channel)];
                if (line != null)
                    line.Values.Add(new ObservablePoint((double)testUpdateEventArgs.Setup.Attenuation, testUpdateEventArgs.Per));
                RaisePropertyChanged("Chart");
            });
        }

        private void CommandTestComplete_Executed(object sender, TestCompleteEventArgs testCompleteEventArgs)
        {
            UiThread.InvokedOnMainThread(() =>
            {
                // Detaching both handlers here means the next start attaches them afresh rather
                // than on top of the old ones. The idle flags are then restored;
                // RxResultVisibility goes back to Hidden, which keeps its layout space, and the
                // chart lines stay in place.
                Service.TestControl.TestUpdate -= CommandTestUpdate_Executed;
                Service.TestControl.TestComplete -= CommandTestComplete_Executed;
                IdleVisibility = Visibility.Visible;
                RaisePropertyChanged("IdleVisibility");
                IdleEnabled = true;
                RaisePropertyChanged("IdleEnabled");
                RunningVisibility = Visibility.Collapsed;
                RaisePropertyChanged("RunningVisibility");
                RxResultVisibility = Visibility.Hidden;
                RaisePropertyChanged("RxResultVisibility");
            });
        }

        private void CommandTestStop_Executed()
        {
            // Only asks TestControl to stop; no view state changes here. The idle flags come back
            // only when the completion handler runs.
            Service.TestControl.Stop();
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Releases nothing and leaves any subscribed TestControl handlers in place.
        /// </summary>
        public void Dispose()
        {
            // nothing
        }

        #endregion

    }
}
