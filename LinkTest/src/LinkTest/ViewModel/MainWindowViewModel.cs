/*
 * Keeps a list of peripherals, bound to the view, in step with a peripheral manager's add and
 * remove events, and runs start and stop on the selected entry. The constructor subscribes to both
 * events before it starts the scan, so reports raised once scanning begins reach the handlers.
 * Each report is marshalled to the UI thread. There an added peripheral is wrapped in a new item,
 * and a removed one is looked up by reference and its item disposed. Dispose unsubscribes first
 * and then disposes every item still listed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Applications.Shared.View;
using Applications.Shared.ViewModel;
using LinkTest.Model;
using Talralor.BleLibrary.Extension;

namespace LinkTest.ViewModel
{
    /// <summary>
    /// The main window: scans with the peripheral manager, lists the peripherals it reports and
    /// starts and stops the link of the selected one through that peripheral's TestControl.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IDisposable
    {
        private readonly MyPeripheralManager manager;

        public ObservableCollection<PeripheralItem> PeripheralList { get; } = new ObservableCollection<PeripheralItem>();

        public PeripheralItem Peripheral { get; set; }

        public ICommand CommandStart { get; private set; }
        public ICommand CommandStop { get; private set; }

        public MainWindowViewModel(MyPeripheralManager manager)
        {
            this.manager = manager;
            // Both actions dereference Peripheral, so each is offered only while one is selected.
            CommandStart = new RelayCommand(x => Peripheral.Control.Start(), x => Peripheral != null);
            CommandStop = new RelayCommand(x => Peripheral.Control.Stop(), x => Peripheral != null);

            manager.PeripheralAdded += Manager_PeripheralAdded;
            manager.PeripheralRemoved += Manager_PeripheralRemoved;
            manager.StartScan();
        }

        // The manager reports on the central's threads; the bound list changes on the UI thread.
        private void Manager_PeripheralAdded(object sender, PeripheralAddedEventArgs<MyEnhancedPeripheral> e)
        {
            UiThread.InvokedOnMainThread(() => PeripheralList.Add(new PeripheralItem(e.Peripheral)));
        }

        private void Manager_PeripheralRemoved(object sender, PeripheralRemovedEventArgs<MyEnhancedPeripheral> e)
        {
            UiThread.InvokedOnMainThread(() =>
            {
                // Items match by the wrapped peripheral's reference; if none matches, for example
                // on a repeated removal, nothing happens.
                PeripheralItem item = PeripheralList.FirstOrDefault(x => x.Peripheral == e.Peripheral);
                if (item != null)
                {
                    PeripheralList.Remove(item);
                    item.Dispose();
                }
            });
        }

        public void Dispose()
        {
            manager.PeripheralAdded -= Manager_PeripheralAdded;
            manager.PeripheralRemoved -= Manager_PeripheralRemoved;
            // Remaining items are disposed but stay in the collection.
            foreach (PeripheralItem item in PeripheralList)
            {
                item.Dispose();
            }
        }
    }
}
