/*
 * Backs a dialog for choosing a HID device interface. The list is built from matching HID devices
 * at construction and again on each refresh command. The first entry is preselected, and
 * InterfaceEnabled reports whether any device was found. The OK command expects the dialog window
 * as its parameter, sets its dialog result to true and closes it, leaving the chosen item in
 * Interface for the caller to read.
 */
#region Using statements

using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;
using DirectTestModeApp.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Applications.Shared.ViewModel
{
    internal class InterfaceSelectionViewModel : ViewModelBase, IDisposable
    {
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int HidVendorId = 0x0000;
        private const int HidProductId = 0x0000;

        private InterfaceItem selectedInterface;
        private ObservableCollection<InterfaceItem> interfaceList;
        private bool interfaceEnabled;
        private ICommand commandRefresh;
        private ICommand commandOk;

        #region Construction

        public InterfaceSelectionViewModel()
        {
            RefreshInterfaceList();
            CommandRefresh = new RelayCommand(ExecuteCommandRefresh, parameter => true);
            CommandOk = new RelayCommand(OnCommandOk, parameter => true);
        }

        #endregion

        #region Public properties

        public ObservableCollection<InterfaceItem> InterfaceList
        {
            get { return interfaceList; }
            private set { interfaceList = value; }
        }

        public InterfaceItem Interface
        {
            get { return selectedInterface; }
            set { selectedInterface = value; }
        }

        public bool InterfaceEnabled
        {
            get { return interfaceEnabled; }
            private set { interfaceEnabled = value; }
        }

        public ICommand CommandRefresh
        {
            get { return commandRefresh; }
            private set { commandRefresh = value; }
        }

        public ICommand CommandOk
        {
            get { return commandOk; }
            private set { commandOk = value; }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Enumerates HID devices for the vendor and product ids above and keeps only those whose
        /// serial number ends with one of two suffixes read from resources. The method is static,
        /// so it can be called without an instance.
        /// </summary>
        public static List<InterfaceHid> GetInterfaceList()
        {
            var result = new List<InterfaceHid>();
            foreach (InterfaceHid iface in InterfaceHid.GetList(HidVendorId, HidProductId, null))
            {
                string serial = iface.Serial;
                if (serial.EndsWith(Resources.HID_SERIAL_SUFFIX_1) || serial.EndsWith(Resources.HID_SERIAL_SUFFIX_2))
                {
                    result.Add(iface);
                }
            }
            return result;
        }

        public void Dispose()
        {
        }

        #endregion

        #region Auxilliary functions

        private void RefreshInterfaceList()
        {
            List<InterfaceHid> interfaces = GetInterfaceList();
            if (interfaces.Any())
            {
                // A new collection is assigned rather than the old one cleared, so the view only
                // sees the change through the notifications raised at the end.
                InterfaceList = new ObservableCollection<InterfaceItem>();
                foreach (IInterface iface in interfaces)
                {
                    InterfaceList.Add(new InterfaceItem(iface));
                }
                // Preselects the first device, so with one device attached the user can confirm at
                // once.
                Interface = InterfaceList[0];
                InterfaceEnabled = true;
            }
            else
            {
                InterfaceList = new ObservableCollection<InterfaceItem>();
                Interface = null;
                // With no devices the list is empty, nothing is selected and InterfaceEnabled is
                // false.
                InterfaceEnabled = false;
            }

            // The property setters raise no change events themselves, so these three notifications
            // are what update the bound view.
            RaisePropertyChanged(nameof(InterfaceList));
            RaisePropertyChanged(nameof(Interface));
            RaisePropertyChanged(nameof(InterfaceEnabled));
        }

        private void ExecuteCommandRefresh(object parameter)
        {
            RefreshInterfaceList();
        }

        /// <summary>
        /// The command parameter is cast with as, so anything other than a Window arrives as null.
        /// </summary>
        private void OnCommandOk(object parameter)
        {
            ExecuteCommandOk(parameter as Window);
        }

        private void ExecuteCommandOk(Window window)
        {
            window.DialogResult = true;
            window.Close();
        }

        #endregion
    }
}
