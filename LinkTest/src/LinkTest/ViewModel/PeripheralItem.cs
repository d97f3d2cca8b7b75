using System;
using LinkTest.Model;
using Talralor.BleLibrary.Extension;

namespace LinkTest.ViewModel
{
    /// <summary>
    /// A peripheral in the main window's list, with its own TestControl that starts and stops its link.
    /// </summary>
    public class PeripheralItem : Applications.Shared.ViewModel.ViewModelBase, IDisposable
    {
        public MyEnhancedPeripheral Peripheral { get; }
        public TestControl Control { get; }

        /// <summary>
        /// The name, or the address where the peripheral has none, with its mode and state.
        /// </summary>
        public string Description
        {
            get { return (string.IsNullOrEmpty(Peripheral.Name) ? Peripheral.Peripheral.Address.ToString() : Peripheral.Name) + " - " + Peripheral.Mode + ", " + Peripheral.State; }
        }

        public PeripheralItem(MyEnhancedPeripheral peripheral)
        {
            Peripheral = peripheral;
            Control = new TestControl(peripheral);
            // TestControl sets the mode before the link changes, so each state change also shows the new mode.
            Peripheral.StateChanged += Peripheral_StateChanged;
        }

        private void Peripheral_StateChanged(object sender, PeripheralStateChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Description));
        }

        public void Dispose()
        {
            Peripheral.StateChanged -= Peripheral_StateChanged;
            Control.Dispose();
        }
    }
}
