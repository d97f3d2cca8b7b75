/*
 * Lists the HID devices that pass a serial filter so that a WPF dialog can bind to them and pick
 * one. The constructor and the refresh command both run GetInterfaceItems. That method rebuilds
 * InterfaceList from the static GetInterfaceList filter, preselects the first entry and then
 * raises change notifications so bound controls reload. The OK command expects the dialog Window
 * as its parameter and closes it with a true result, and the caller then reads Interface.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Applications.Shared.ViewModel;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;

namespace App.Interfaces
{
    class InterfaceSelectionViewModel : ViewModelBase, IDisposable
    {
        protected static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties

        public ObservableCollection<InterfaceItem> InterfaceList { get; private set; }

        /// <summary>
        /// The setter raises no notification: bindings write the user's choice here, and
        /// GetInterfaceItems raises the change by hand when it replaces the value.
        /// </summary>
        public InterfaceItem Interface { get; set; }

        public bool InterfaceEnabled { get; private set; }

        #endregion

        #region Commands
        public ICommand CommandRefresh { get; private set; }
        private void ExecuteCommandRefresh(Object obj)
        {
            GetInterfaceItems();
        }

        public ICommand CommandOk { get; private set; }
        private void ExecuteCommandOk(Object obj)
        {
            // The as-cast gives the argument the static type Window, so this call binds to the
            // private Window overload instead of recursing; a parameter that is not a Window
            // arrives there as null.
            ExecuteCommandOk(obj as Window);
        }

        #endregion 

        #region Constructor


        public InterfaceSelectionViewModel()
        {
            GetInterfaceItems();
            CommandRefresh = new RelayCommand(ExecuteCommandRefresh, param => true);
            CommandOk = new RelayCommand(ExecuteCommandOk, param => true);
        }


        #endregion


        private void GetInterfaceItems()
        {
            var interfaceList = GetInterfaceList();

            if (interfaceList.Any())
            {
                // A new collection replaces the old one instead of clearing it, which is why
                // InterfaceList has to be raised below for bindings to pick it up.
                InterfaceList = new ObservableCollection<InterfaceItem>();
                foreach (var @interface in interfaceList)
                    InterfaceList.Add(new InterfaceItem(@interface));
                Interface = InterfaceList[0];
                InterfaceEnabled = true;
            }
            else
            {
                InterfaceList = new ObservableCollection<InterfaceItem>();
                Interface = null;
                InterfaceEnabled = false;
            }
            RaisePropertyChanged("InterfaceList");
            RaisePropertyChanged("Interface");
            RaisePropertyChanged("InterfaceEnabled");
        }

        public static List<InterfaceHid> GetInterfaceList()
        {
            var interfaceList = new List<InterfaceHid>();
            foreach (var interfaceObj in InterfaceHid.GetList(0x0A12, 0x0001))
            {
                var serial = interfaceObj.Serial;
                // Keeps only devices whose serial ends in one of these two suffixes; all others
                // returned for the ID pair are dropped.
                if (serial.EndsWith("__03") || serial.EndsWith("_ff_03"))
                    interfaceList.Add(interfaceObj);
            }
            return interfaceList;
        }

        private void ExecuteCommandOk(Window window)
        {
            // Setting DialogResult works only on a window opened with ShowDialog, and it already
            // ends the dialog.
            window.DialogResult = true;
            window.Close();
        }

        public void Dispose()
        {
        }
    }
}
