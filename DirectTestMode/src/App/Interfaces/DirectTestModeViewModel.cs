/*
 * View model for a Bluetooth direct test mode screen. The constructor fills the option lists
 * according to the configured core specification and the connected device's capabilities, and
 * picks a default in each. Start and stop commands drive
 * DirectTestMode.Model.Service.SingleControl. Starting a receive test also subscribes to its
 * TestResult event, whose results are moved onto the main thread to update the packet and
 * error-rate texts. The visibility and enabled flags switch the view between idle and running
 * layouts. Their setters raise no change notification, so each test method raises PropertyChanged
 * itself after assigning them.
 */
using Applications.Shared.Model.DirectTestMode;
using Applications.Shared.View;
using Applications.Shared.ViewModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Talralor.Bluetooth.DirectTestMode;
using DirectTestMode.Model;
using DirectTestMode.View;
using DirectTestMode.ViewModel;
using MessageBoxButton = Applications.Shared.ViewModel.MessageBoxButton;
using MessageBoxImage = Applications.Shared.ViewModel.MessageBoxImage;

namespace App.Interfaces
{
    /// <summary>
    /// All option lists and defaults are settled once in the constructor, and the test methods read
    /// the selected items only when a test starts.
    /// </summary>
    class DirectTestModeViewModel : ViewModelBase, IDisposable
    {
        #region Commands

        /// <summary>
        /// Each command's can-execute always returns true, so the view can only block invalid
        /// clicks through IdleEnabled and the visibility flags, not through CanExecute.
        /// </summary>
        public ICommand CommandTestRxStart { get; private set; }
        public ICommand CommandTestTxStart { get; private set; }
        public ICommand CommandTestStop { get; private set; }

        #endregion

        #region List

        /// <summary>
        /// Plain List instances filled only in the constructor; items added later would not notify
        /// the bound view.
        /// </summary>
        public List<ChannelItem> ChannelList { get; } = new List<ChannelItem>();
        public List<BitPatternItem> BitPatternList { get; } = new List<BitPatternItem>();
        public List<LengthItem> LengthList { get; } = new List<LengthItem>();
        public List<PhyItem> PhyList { get; } = new List<PhyItem>();
        public List<TxPowerItem> TxPowerList { get; } = new List<TxPowerItem>();

        #endregion

        #region Setting Item

        ChannelItem channel;
        /// <summary>
        /// The selection setters below raise no notification, so changing them in code would not
        /// refresh the view; the values are read by TestRxStart and TestTxStart.
        /// </summary>
        public ChannelItem Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        BitPatternItem bitPattern;
        public BitPatternItem BitPattern
        {
            get { return bitPattern; }
            set { bitPattern = value; }
        }

        LengthItem length;
        public LengthItem Length
        {
            get { return length; }
            set { length = value; }
        }

        PhyItem phy;
        public PhyItem Phy
        {
            get { return phy; }
            set { phy = value; }
        }

        /// <summary>
        /// Visible only when the device implements IDeviceTxPower, which also decides whether
        /// TxPowerList is filled.
        /// </summary>
        Visibility txPowerVisibility;
        public Visibility TxPowerVisibility
        {
            get { return txPowerVisibility; }
            private set { txPowerVisibility = value; }
        }

        TxPowerItem txPower;
        public TxPowerItem TxPower
        {
            get { return txPower; }
            set { txPower = value; }
        }

        /// <summary>
        /// Visible only when the device implements IDeviceAttenuation.
        /// </summary>
        Visibility attenuationVisibility;
        public Visibility AttenuationVisibility
        {
            get { return attenuationVisibility; }
            private set { attenuationVisibility = value; }
        }

        decimal attenuation;
        public decimal Attenuation
        {
            get { return attenuation; }
            set
            {
                // Clamps the value to the range 0 to 42; for example 50 becomes 42 and -3 becomes
                // 0.
                var v = Math.Min(Math.Max(0, value), 42);

                // The device and the view are updated only on a real change. Because the field
                // starts at 0, the constructor's Attenuation = 0 sends nothing to SingleControl.
                if (v != attenuation)
                {
                    attenuation = v;

                    DirectTestMode.Model.Service.SingleControl.Attenuation = v;
                    RaisePropertyChanged(nameof(Attenuation));
                }
            }
        }

        #endregion

        #region Result Item

        /// <summary>
        /// Shows "..." while a receive test waits for its first result, the formatted count once
        /// results arrive, and an empty string after stop.
        /// </summary>
        string packetCount;
        public string PacketCount
        {
            get { return packetCount; }
            private set { packetCount = value; }
        }

        string errorRate;
        public string ErrorRate
        {
            get { return errorRate; }
            private set { errorRate = value; }
        }

        #endregion

        #region Binding Item

        Visibility idleVisibility;
        public Visibility IdleVisibility
        {
            get { return idleVisibility; }
            private set { idleVisibility = value; }
        }

        Visibility runningVisibility;
        public Visibility RunningVisibility
        {
            get { return runningVisibility; }
            private set { runningVisibility = value; }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the result area's layout space reserved while no
        /// receive test runs.
        /// </summary>
        Visibility rxResultVisibility;
        public Visibility RxResultVisibility
        {
            get { return rxResultVisibility; }
            private set { rxResultVisibility = value; }
        }

        bool idleEnabled;
        public bool IdleEnabled
        {
            get { return idleEnabled; }
            private set { idleEnabled = value; }
        }


        #endregion

        #region LogFile

        public ICommand CommandOpenLogFileEditor { get; private set; }

        public ICommand CommandOpenLogFilePowerShell { get; private set; }

        private void OpenLogFileEditor()
        {
            try
            {
                // Opens the log through the shell's file association. Any exception, including one
                // from a missing log path, ends in the error message box, but only if a message
                // box service is registered.
                Process.Start(new ProcessStartInfo(DirectTestMode.App.LogFile ?? "") { UseShellExecute = true });
            }
            catch (Exception)
            {
                var svcMessageBox = ServiceContainer.Instance.GetService<IMessageBoxService>();

                if (svcMessageBox != null)
                    svcMessageBox.Show("Failed to open log file.", "Operation Failed",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenLogFilePowerShell()
        {
            try
            {
                var processInfo = new ProcessStartInfo();

                processInfo.FileName = @"powershell.exe";
                // Single quotes are doubled so the path stays intact inside the PowerShell
                // single-quoted literal; for example a'b.log becomes 'a''b.log'. -Wait keeps the
                // window following lines appended to the log.
                processInfo.Arguments = $@"Get-Content -LiteralPath '{(DirectTestMode.App.LogFile ?? "").Replace("'", "''")}' -Wait";

                new Process { StartInfo = processInfo }.Start();
            }
            catch (Exception)
            {
                var svcMessageBox = ServiceContainer.Instance.GetService<IMessageBoxService>();

                if (svcMessageBox != null)
                    svcMessageBox.Show("Failed to open log file.", "Operation Failed",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Constructor / Destructor

        public DirectTestModeViewModel()
		{
			// Adds channels 0 through 39, 40 items in all; the default is channel 0.
			for (var v = 0; v <= 39; v ++)
            {
                ChannelList.Add(new ChannelItem(v));
            }

            Channel = ChannelList[0];

            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.PRBS9));
            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.Hex0F));
            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.Hex55));
            BitPatternList.Add(new BitPatternItem(Talralor.Bluetooth.DirectTestMode.BitPattern.HexFF));

            BitPattern = BitPatternList[0];

            // Core30 or later gives lengths 1 to 251, anything earlier gives 1 to 37. The
            // specification value is cast to CoreSpecification before the comparison.
            int maxTestDataLength = (CoreSpecification)DirectTestMode.Model.Service.Configuration.InterfaceSettings.Specification >= CoreSpecification.Core30 ? 251 : 37;
            for (int i = 1; i <= maxTestDataLength; i += 1)
            {
                LengthList.Add(new LengthItem(i));
            }
            // 37 lies inside both ranges, so Find always returns an item and Length is never null.
            Length = LengthList.Find(x => x.Length == 37);

            if ((CoreSpecification)DirectTestMode.Model.Service.Configuration.InterfaceSettings.Specification >= CoreSpecification.Core40)
            {
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.OnePhyS8));
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.OnePhyS2));
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.OnePhy1M));
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.OnePhy2M));

                // Index 2 is OnePhy1M, so the default PHY is 1M in both branches.
                Phy = PhyList[2];
            }
            else
            {
                PhyList.Add(new PhyItem(Talralor.Bluetooth.DirectTestMode.Phy.OnePhy1M));
                Phy = PhyList[0];
            }

            //TxPower
            if (DirectTestMode.Model.Service.Device is IDeviceTxPower)
            {
                TxPowerVisibility = Visibility.Visible;
                TxPowerList.Add(new TxPowerItem(-40));
                TxPowerList.Add(new TxPowerItem(-20));
                TxPowerList.Add(new TxPowerItem(-16));
                TxPowerList.Add(new TxPowerItem(-12));
                TxPowerList.Add(new TxPowerItem(-8));
                TxPowerList.Add(new TxPowerItem(-4));
                TxPowerList.Add(new TxPowerItem(0));
                TxPowerList.Add(new TxPowerItem(2));
                TxPowerList.Add(new TxPowerItem(3));
                TxPowerList.Add(new TxPowerItem(4));
                TxPowerList.Add(new TxPowerItem(5));
                TxPowerList.Add(new TxPowerItem(6));
                TxPowerList.Add(new TxPowerItem(7));
                TxPowerList.Add(new TxPowerItem(8));
                // Index 6 is the 0 level, the default.
                TxPower = TxPowerList[6];
            }
            else
            {
                TxPowerVisibility = Visibility.Collapsed;
                // A null TxPower makes TestTxStart pass a null level via TxPower?.Level.
                TxPower = null;
            }

            AttenuationVisibility = DirectTestMode.Model.Service.Device is IDeviceAttenuation ? Visibility.Visible : Visibility.Collapsed;
            Attenuation = 0;

            IdleVisibility = Visibility.Visible;
            RunningVisibility = Visibility.Collapsed;
            RxResultVisibility = Visibility.Hidden;
            IdleEnabled = true;

            // Each lambda ignores the command parameter.
            CommandTestRxStart = new RelayCommand(x => TestRxStart(), c => true);
            CommandTestTxStart = new RelayCommand(x => TestTxStart(), c => true);
            CommandTestStop = new RelayCommand(x => TestStop(), x => true);

            CommandOpenLogFileEditor = new RelayCommand(x => OpenLogFileEditor(), x => true);
            CommandOpenLogFilePowerShell = new RelayCommand(x => OpenLogFilePowerShell(), x => true);
        }

        #endregion

        #region Test Item

        void TestRxStart()
        {
            // Subscribing before StartRx means results raised as soon as the test runs reach
            // Service_TestRecieved.
            DirectTestMode.Model.Service.SingleControl.TestResult += Service_TestRecieved;

            // Dereferences Channel, Length, BitPattern and Phy directly; the constructor gives
            // each a non-null default. The 1000 is passed through as given.
            DirectTestMode.Model.Service.SingleControl.StartRx(Channel.Channel, Length.Length, BitPattern.BitPattern, Phy.Phy, 1000);

            // Switches the view to its running state and shows the receive results area; the
            // notifications follow because these setters raise none.
            IdleVisibility = Visibility.Collapsed;
            RunningVisibility = Visibility.Visible;
            RxResultVisibility = Visibility.Visible;
            IdleEnabled = false;
            RaisePropertyChanged(nameof(IdleVisibility));
            RaisePropertyChanged(nameof(RunningVisibility));
            RaisePropertyChanged(nameof(RxResultVisibility));
            RaisePropertyChanged(nameof(IdleEnabled));

            // Placeholders shown until the first TestResult event arrives.
            PacketCount = "...";
            ErrorRate = "...";
            RaisePropertyChanged(nameof(PacketCount));
            RaisePropertyChanged(nameof(ErrorRate));
        }

        void TestTxStart()
        {
            // Unlike the receive test, no TestResult subscription is made, so a transmit test
            // shows no results.
            DirectTestMode.Model.Service.SingleControl.StartTx(Channel.Channel, Length.Length, BitPattern.BitPattern, Phy.Phy,
                TxPower?.Level);

            IdleVisibility = Visibility.Collapsed;
            RunningVisibility = Visibility.Visible;
            // The receive result area stays hidden during a transmit test.
            RxResultVisibility = Visibility.Hidden;
            IdleEnabled = false;
            RaisePropertyChanged(nameof(IdleVisibility));
            RaisePropertyChanged(nameof(RunningVisibility));
            RaisePropertyChanged(nameof(RxResultVisibility));
            RaisePropertyChanged(nameof(IdleEnabled));
        }

        void TestStop()
        {
            // Unsubscribing before Stop keeps results raised after this point from refilling the
            // strings cleared below.
            DirectTestMode.Model.Service.SingleControl.TestResult -= Service_TestRecieved;

            DirectTestMode.Model.Service.SingleControl.Stop();

            // Clears the results so a later test does not show stale numbers.
            PacketCount = "";
            ErrorRate = "";
            RaisePropertyChanged(nameof(PacketCount));
            RaisePropertyChanged(nameof(ErrorRate));

            // Restores the idle layout and re-enables the settings.
            IdleVisibility = Visibility.Visible;
            RunningVisibility = Visibility.Collapsed;
            RxResultVisibility = Visibility.Hidden;
            IdleEnabled = true;
            RaisePropertyChanged(nameof(IdleVisibility));
            RaisePropertyChanged(nameof(RunningVisibility));
            RaisePropertyChanged(nameof(RxResultVisibility));
            RaisePropertyChanged(nameof(IdleEnabled));
        }

        void Service_TestRecieved(object sender, TestResultEventArgs e)
        {
            // The property updates and change notifications are run through
            // UiThread.InvokedOnMainThread before the bound view sees them. For example Count 120
            // and Per 0.5 give "Received Packet: 120" and "Error Rate: 0.5".
            UiThread.InvokedOnMainThread(() =>
            {
                PacketCount = string.Format("Received Packet: {0}", e.Count);
                ErrorRate = string.Format("Error Rate: {0}", e.Per);

                RaisePropertyChanged(nameof(PacketCount));
                RaisePropertyChanged(nameof(ErrorRate));
            });
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
        }

        #endregion
    }
}
