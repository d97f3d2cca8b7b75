/*
 * Builds the state of the interface selection dialog from the HID devices that GetHidInterfaces
 * returns. Init wraps each device in an InterfaceItem, selects the first one, and enables the
 * choice only when at least one device was found. The refresh command runs Init again and replaces
 * the whole list. The OK command takes the window passed as its command parameter, sets its dialog
 * result to true and closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using Applications.Shared.ViewModel;
using Talralor.DotNETLibrary;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;

namespace App.EmbeddedResources
{
    internal class InterfaceSelectionViewModel : ViewModelBase, IDisposable
    {
        #region Log
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion


        #region Properties
        /// <summary>
        /// Holds the selected item, or null when no device was found. The setter raises no change
        /// notification, so Init raises it explicitly.
        /// </summary>
        private InterfaceItem _interface;
        private ObservableCollection<InterfaceItem> _interfaceList;
        public ObservableCollection<InterfaceItem> InterfaceList
        {
            get { return _interfaceList; }
            private set { _interfaceList = value; }
        }

        public InterfaceItem Interface
        {
            get
            {
                return _interface;
            }
            set
            {
                _interface = value;
            }
        }

        /// <summary>
        /// True only while Init has found at least one device.
        /// </summary>
        private bool _interfaceEnabled;
        public bool InterfaceEnabled
        {
            get { return _interfaceEnabled; }
            private set { _interfaceEnabled = value; }
        }

        private ICommand _commandRefresh;
        public ICommand CommandRefresh
        {
            get { return _commandRefresh; }
            private set { _commandRefresh = value; }
        }

        private ICommand _commandOk;
        public ICommand CommandOk
        {
            get { return _commandOk; }
            private set { _commandOk = value; }
        }
        #endregion


        #region Constructo
        public InterfaceSelectionViewModel()
        {
            this.Init();

            // Both commands report CanExecute as true unconditionally, and each receives the
            // dialog window as its command parameter.
            CommandRefresh			= new RelayCommand(new Action<object>(this.ExecuteCommandRefresh), param => true);
            CommandOk               = new RelayCommand(new Action<object>(this.OnCommandOk), param => true);
        }

        private void Init()
        {
            List<InterfaceHid> iList = GetHidInterfaces();

            if (iList.Any())
            {
                // Each call builds a new collection instead of clearing the old one, so bindings
                // only see it through the PropertyChanged calls at the end of Init.
                this.InterfaceList = new ObservableCollection<InterfaceItem>();
                IInterface @interface;
                foreach (InterfaceHid item in iList)
                {
                    @interface = item;
                    this.InterfaceList.Add(new InterfaceItem(@interface));
                }
                // Preselects the first device that passed the filter, in the order GetList
                // returned them.
                this.Interface = this.InterfaceList[0];
                this.InterfaceEnabled = true;
            }
            else
            {
                this.InterfaceList = new ObservableCollection<InterfaceItem>();
                this.Interface = null;
                this.InterfaceEnabled = false;
            }
            // None of the setters raises a notification, so these three calls are what push the
            // new state to the bindings. Without them, a refresh would leave the view showing the
            // previous list.
            this.RaisePropertyChanged("Interface");
            this.RaisePropertyChanged("InterfaceList");
            this.RaisePropertyChanged("InterfaceEnabled");
        }

        /// <summary>
        /// Lists the HID devices that match the two fixed identifiers and keeps only those whose
        /// serial ends in "FE" or "FF". For example, "12FF" is kept and "12FD" is dropped. When
        /// nothing matches, it returns an empty list, not null.
        /// </summary>
        public static List<InterfaceHid> GetHidInterfaces()
        {
            List<InterfaceHid> iList = new List<InterfaceHid>();
            var list = InterfaceHid.GetList(0x0B75, 0x5500, null);
            foreach (var interfaceHid in list)
            {
                if (interfaceHid.Serial.EndsWith("FE") || interfaceHid.Serial.EndsWith("FF"))
                    iList.Add(interfaceHid);
            }
            return iList;
        }
        #endregion


        #region Methods
        /// <summary>
        /// Reloads the list of available interfaces.
        /// </summary>
        private void ExecuteCommandRefresh(object window)
        {
            this.Init();
        }

        private void OnCommandOk(object window)
        {
            ExecuteCommandOk(window as Window);
        }

        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Windows.DialogResultConverter")]
        private void ExecuteCommandOk(Window window)
        {
            // Setting DialogResult to true makes the ShowDialog call that opened this window
            // return true.
            window.DialogResult = true;
            window.Close();
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
        }
        #endregion
    }
}
