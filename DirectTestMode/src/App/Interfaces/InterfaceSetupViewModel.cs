/*
 * Backs an interface setup dialog. It lists the interfaces returned by Service.GetInterfaceList
 * and, for the chosen one, builds lists of communication types, baud rates, handshakes and
 * parities, preselecting entries that match Service.Configuration. Each selection setter writes
 * straight back into Service.Configuration, either InterfaceIdentifier or InterfaceSettings. That
 * shared configuration is therefore both the source of the preselection and the place where
 * choices are stored. notifyInterfaceChange runs at construction and on the Refresh command, and
 * the Ok command saves the configuration before giving the window a true dialog result.
 */
using Applications.Shared.ViewModel;
using Talralor.Bluetooth.DirectTestMode;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;
using DirectTestMode.Model;
using DirectTestMode.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace App.Interfaces
{
    /// <summary>
    /// Property setters here raise no change notification themselves; each notify method raises
    /// PropertyChanged by name for the list, selection and visibility it rebuilt.
    /// </summary>
    class InterfaceSetupViewModel : ViewModelBase, IDisposable
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Interface
        private InterfaceItem _interface;
        public ObservableCollection<InterfaceItem> InterfaceList { get; private set; }
        /// <summary>
        /// Setting an interface stores its identifier in the configuration and then rebuilds the
        /// type, baud rate, handshake and parity lists, because their contents depend on the
        /// interface's concrete type.
        /// </summary>
        public InterfaceItem Interface
        {
            get
            {
                return _interface;
            }
            set
            {
                _interface = value;
                // A null selection stores an empty identifier rather than null.
                if (_interface != null)
                    Service.Configuration.InterfaceIdentifier = _interface.Interface.Identifier;
                else
                    Service.Configuration.InterfaceIdentifier = "";
                notifyTypeList();
                notifyBaudrateList();
                notifyHandshakeList();
                notifyParityList();
            }
        }

        /// <summary>
        /// True only when the last refresh found at least one interface.
        /// </summary>
        private bool _interfaceEnabled;
        public bool InterfaceEnabled
        {
            get { return _interfaceEnabled; }
            private set
            {
                _interfaceEnabled = value;
            }
        }
        #endregion

        #region Type
        /// <summary>
        /// Visible when an interface is selected and it is not an InterfaceHid; notifyParityList
        /// sets it at its end, after the other lists are rebuilt.
        /// </summary>
        private Visibility _separatorEnabled;
        public Visibility SeparatorEnabled
        {
            get { return _separatorEnabled; }
            private set { _separatorEnabled = value; }
        }

        private List<CommunicationTypeItem> _typeList;
        public List<CommunicationTypeItem> TypeList
        {
            get { return _typeList; }
            private set { _typeList = value; }
        }

        private Visibility _typeEnabled;
        public Visibility TypeEnabled
        {
            get { return _typeEnabled; }
            private set { _typeEnabled = value; }
        }

        private CommunicationTypeItem _type;
        /// <summary>
        /// A non-null type copies both its Specification and Protocol into InterfaceSettings. A
        /// null value only clears the field and leaves the stored settings as they were.
        /// </summary>
        public CommunicationTypeItem Type
        {
            get { return _type; }
            set
            {
                _type = value;
                if (value != null)
                {
                    Service.Configuration.InterfaceSettings.Specification = value.Specification;
                    Service.Configuration.InterfaceSettings.Protocol = value.Protocol;
                }
            }
        }
        #endregion

        #region Baudrate
        private List<CommunicationBaudrateItem> _baudrateList;
        public List<CommunicationBaudrateItem> BaudrateList
        {
            get { return _baudrateList; }
            private set { _baudrateList = value; }
        }

        private Visibility _baudrateEnabled;
        public Visibility BaudrateEnabled
        {
            get { return _baudrateEnabled; }
            private set { _baudrateEnabled = value; }
        }

        private CommunicationBaudrateItem _baudrate;
        /// <summary>
        /// Only a non-null item updates the stored baud rate; the same holds for Handshake and
        /// Parity below.
        /// </summary>
        public CommunicationBaudrateItem Baudrate
        {
            get { return _baudrate; }
            set
            {
                _baudrate = value;
                if (value != null)
                    Service.Configuration.InterfaceSettings.Baudrate = value.Baudrate;
            }
        }
        #endregion

        #region Handshake
        private List<CommunicationHandshakeItem> _handshakeList;
        public List<CommunicationHandshakeItem> HandshakeList
        {
            get { return _handshakeList; }
            private set { _handshakeList = value; }
        }

        private Visibility _handshakeEnabled;
        public Visibility HandshakeEnabled
        {
            get { return _handshakeEnabled; }
            private set { _handshakeEnabled = value; }
        }

        private CommunicationHandshakeItem _handshake;
        public CommunicationHandshakeItem Handshake
        {
            get { return _handshake; }
            set
            {
                _handshake = value;
                if (value != null)
                    Service.Configuration.InterfaceSettings.Handshake = value.Handshake;
            }
        }
        #endregion

        #region Parity
        private List<CommunicationParityItem> _parityList;
        public List<CommunicationParityItem> ParityList
        {
            get { return _parityList; }
            private set { _parityList = value; }
        }

        private Visibility _parityEnabled;
        public Visibility ParityEnabled
        {
            get { return _parityEnabled; }
            private set { _parityEnabled = value; }
        }

        private CommunicationParityItem _parity;
        public CommunicationParityItem Parity
        {
            get { return _parity; }
            set
            {
                _parity = value;
                if (value != null)
                    Service.Configuration.InterfaceSettings.Parity = value.Parity;
            }
        }
        #endregion

        #region Command
        #region Refresh
        private ICommand _commandRefresh;
        public ICommand CommandRefresh
        {
            get
            {
                return _commandRefresh;
            }
            private set
            {
                _commandRefresh = value;
            }
        }
        #endregion

        #region Ok
        private ICommand _commandOk;
        public ICommand CommandOk
        {
            get { return _commandOk; }
            private set { _commandOk = value; }
        }
        #endregion
        #endregion

        public InterfaceSetupViewModel()
        {
            // Lists are built before the commands exist, so the initial selections come from the
            // saved configuration.
            notifyInterfaceChange();

            CommandRefresh = new RelayCommand(x => notifyInterfaceChange(), x => true);
            // The command parameter is expected to be the dialog's Window; it is cast with as.
            CommandOk = new RelayCommand(x => ExecuteCommandOk(x as Window), x => true);
        }

        private void notifyInterfaceChange()
        {
            // Each refresh replaces InterfaceList with a new collection instead of editing the old
            // one.
            List<IInterface> interfaces = Service.GetInterfaceList();

            if (interfaces.Any<IInterface>())
            {
                InterfaceList = new ObservableCollection<InterfaceItem>();
                foreach (IInterface iface in interfaces)
                    InterfaceList.Add(new InterfaceItem(iface));

                // Defaults to the first interface, and the last entry whose identifier equals the
                // stored one wins. For example, if the stored identifier matches the third entry,
                // that entry is selected; if none match, the first stays selected.
                InterfaceItem indexInterface = InterfaceList[0];
                foreach (InterfaceItem iface in InterfaceList)
                    if (Service.Configuration.InterfaceIdentifier != null)
                        if (iface.Interface.Identifier == Service.Configuration.InterfaceIdentifier)
                            indexInterface = iface;
                // Assigning through the property writes the chosen identifier back and rebuilds
                // the dependent lists; the calls at the end of this method rebuild them a second
                // time.
                Interface = indexInterface;
                InterfaceEnabled = true;
            }
            else
            {
                // With no interfaces the list is empty, Interface becomes null, which stores an
                // empty identifier, and every dependent list below ends up hidden.
                InterfaceList = new ObservableCollection<InterfaceItem>();
                Interface = null;
                InterfaceEnabled = false;
            }
            // Raised after both branches because the property setters do not notify.
            RaisePropertyChanged("InterfaceList");
            RaisePropertyChanged("Interface");
            RaisePropertyChanged("InterfaceEnabled");

            notifyTypeList();
            notifyBaudrateList();
            notifyHandshakeList();
            notifyParityList();
        }

        private void notifyTypeList()
        {
            // Rebuilt on every call, so any previous TypeList instance is dropped.
            TypeList = new List<CommunicationTypeItem>();
            if (Interface != null)
            {
                // Compares exact runtime types, so a subclass of InterfaceComport would not get
                // these entries. The baud rate, handshake and parity methods test with is, which
                // also accepts subclasses.
                if (_interface.Interface.GetType() == typeof(InterfaceComport))
                {
                    TypeList.Add(new CommunicationTypeItem("UART HCI (Talralor)", Protocol.Hci, Specification.Bluetooth40));
                    TypeList.Add(new CommunicationTypeItem("UART HCI (Genesys)", Protocol.Hci, Specification.Bluetooth35));
                    TypeList.Add(new CommunicationTypeItem("UART HCI (Bluetooth 5.00)", Protocol.Hci, Specification.Bluetooth50));
                    TypeList.Add(new CommunicationTypeItem("Three-Wire (Bluetooth 4.00)", Protocol.ThreeWire, Specification.Bluetooth40));
                    TypeList.Add(new CommunicationTypeItem("Three-Wire (Bluetooth 3.50)", Protocol.ThreeWire, Specification.Bluetooth35));
                    TypeList.Add(new CommunicationTypeItem("Three-Wire (Bluetooth 5.00)", Protocol.ThreeWire, Specification.Bluetooth50));
                }

                // A COM port gets all nine entries (six UART/Three-Wire and three USB); an
                // InterfaceUsb gets only the three USB entries; any other interface type gets
                // none.
                if (_interface.Interface.GetType() == typeof(InterfaceComport) || _interface.Interface.GetType() == typeof(Talralor.Bluetooth.Hci.Usb.InterfaceUsb))
                {
                    TypeList.Add(new CommunicationTypeItem("USB (Bluetooth 4.00)", Protocol.CustomSpecific, Specification.Bluetooth40));
                    TypeList.Add(new CommunicationTypeItem("USB (Bluetooth 3.50, CSR)", Protocol.CustomSpecific, Specification.Bluetooth35));
                    TypeList.Add(new CommunicationTypeItem("USB (Bluetooth 5.00)", Protocol.CustomSpecific, Specification.Bluetooth50));
                }
            }

            // An empty list hides the type selector and leaves Type as it was.
            if (TypeList.Count > 0)
            {
                TypeEnabled = Visibility.Visible;
                // Falls back to the first entry unless an entry matches both the stored
                // Specification and Protocol. For example, stored ThreeWire with Bluetooth35 on a
                // COM port selects "Three-Wire (Bluetooth 3.50)", while on a USB interface the
                // same settings match nothing and "USB (Bluetooth 4.00)" is chosen.
                CommunicationTypeItem indexType = TypeList[0];
                foreach (CommunicationTypeItem x in TypeList)
                    if (x.Specification == Service.Configuration.InterfaceSettings.Specification && x.Protocol == Service.Configuration.InterfaceSettings.Protocol)
                        indexType = x;
                // Assigning through the property writes the chosen entry's Specification and
                // Protocol back, so a fallback choice also becomes the stored setting.
                Type = indexType;
            }
            else
                TypeEnabled = Visibility.Hidden;

            RaisePropertyChanged("TypeList");
            RaisePropertyChanged("Type");
            RaisePropertyChanged("TypeEnabled");
        }

        private void notifyBaudrateList()
        {
            // Only COM port interfaces get baud rate, handshake and parity choices. Otherwise the
            // selector is hidden, and the list and selection keep their previous values.
            if (Interface != null && _interface.Interface is InterfaceComport)
            {
                BaudrateEnabled = Visibility.Visible;
                BaudrateList = new List<CommunicationBaudrateItem>();
                BaudrateList.Add(new CommunicationBaudrateItem(1200));
                BaudrateList.Add(new CommunicationBaudrateItem(2400));
                BaudrateList.Add(new CommunicationBaudrateItem(4800));
                BaudrateList.Add(new CommunicationBaudrateItem(9600));
                BaudrateList.Add(new CommunicationBaudrateItem(19200));
                BaudrateList.Add(new CommunicationBaudrateItem(38400));
                BaudrateList.Add(new CommunicationBaudrateItem(57600));
                BaudrateList.Add(new CommunicationBaudrateItem(115200));
                BaudrateList.Add(new CommunicationBaudrateItem(230400));
                BaudrateList.Add(new CommunicationBaudrateItem(460800));
                BaudrateList.Add(new CommunicationBaudrateItem(921600));
                BaudrateList.Add(new CommunicationBaudrateItem(2000000));
                // Index 4 is 19200, the default when the stored rate is not in the list. For
                // example, a stored 115200 selects 115200, while a stored 14400 falls back to
                // 19200.
                CommunicationBaudrateItem indexBaudrate = BaudrateList[4];
                foreach (CommunicationBaudrateItem x in BaudrateList)
                    if (x.Baudrate == Service.Configuration.InterfaceSettings.Baudrate)
                        indexBaudrate = x;
                // Writes the selected rate back, so a defaulted 19200 replaces an unlisted stored
                // value.
                Baudrate = indexBaudrate;
            }
            else
                BaudrateEnabled = Visibility.Hidden;

            RaisePropertyChanged("BaudrateList");
            RaisePropertyChanged("Baudrate");
            RaisePropertyChanged("BaudrateEnabled");
        }

        private void notifyHandshakeList()
        {
            if (Interface != null && _interface.Interface is InterfaceComport)
            {
                HandshakeEnabled = Visibility.Visible;
                HandshakeList = new List<CommunicationHandshakeItem>();
                HandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.RequestToSendXOnXOff));
                HandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.XOnXOff));
                HandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.None));
                HandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.RequestToSend));
                // Defaults to RequestToSendXOnXOff, the first entry, when the stored handshake
                // matches none of the four entries.
                CommunicationHandshakeItem indexHandshake = HandshakeList[0];
                foreach (CommunicationHandshakeItem x in HandshakeList)
                    if (x.Handshake == Service.Configuration.InterfaceSettings.Handshake)
                        indexHandshake = x;
                // Writes the selected handshake back into InterfaceSettings.
                Handshake = indexHandshake;
            }
            else
                HandshakeEnabled = Visibility.Hidden;

            RaisePropertyChanged("HandshakeList");
            RaisePropertyChanged("Handshake");
            RaisePropertyChanged("HandshakeEnabled");
        }

        private void notifyParityList()
        {
            if (Interface != null && _interface.Interface is InterfaceComport)
            {
                ParityEnabled = Visibility.Visible;
                ParityList = new List<CommunicationParityItem>();
                ParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Even));
                ParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Mark));
                ParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.None));
                ParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Odd));
                ParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Space));
                // Defaults to Even, the first entry, when the stored parity matches none of the
                // five entries.
                CommunicationParityItem indexParity = ParityList[0];
                foreach (CommunicationParityItem x in ParityList)
                    if (x.Parity == Service.Configuration.InterfaceSettings.Parity)
                        indexParity = x;
                // Writes the selected parity back into InterfaceSettings.
                Parity = indexParity;
            }
            else
                ParityEnabled = Visibility.Hidden;

            RaisePropertyChanged("ParityList");
            RaisePropertyChanged("Parity");
            RaisePropertyChanged("ParityEnabled");

            // Checked here so the separator is updated on every path that rebuilds the lists, both
            // from the Interface setter and from a refresh.
            if (Interface != null && _interface.Interface.GetType() != typeof(InterfaceHid))
                SeparatorEnabled = Visibility.Visible;
            else
                SeparatorEnabled = Visibility.Hidden;
            RaisePropertyChanged("SeparatorEnabled");
        }

        /// <summary>
        /// Requires a non-null window. The configuration is saved before the dialog result is set,
        /// so the selections held in Service.Configuration are persisted before the window is
        /// hidden.
        /// </summary>
        private void ExecuteCommandOk(Window window)
        {
            Service.SaveConfiguration();
            window.DialogResult = true;
            window.Hide();
        }

        public void Dispose()
        {
        }
    }


}
