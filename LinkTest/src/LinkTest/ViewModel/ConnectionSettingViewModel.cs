/*
 * Backs a connection settings dialog. It lists the interfaces returned by
 * Service.GetInterfaceList, preselects the one whose identifier matches Service.Configuration, and
 * writes each user choice straight back into Service.Configuration. Choices cascade: setting
 * Interface rebuilds the dongle type list, and setting DongleType rebuilds the baudrate, handshake
 * and parity lists. The serial lists are filled only for a comport interface with one particular
 * dongle type; otherwise they are emptied and hidden. Each reload picks a default item by index,
 * then replaces it with the item matching the stored configuration, so refreshing restores earlier
 * choices, and the OK command saves the configuration and closes the window passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using a;
using Applications.Shared.ViewModel;
using Talralor.Bluetooth.Hci.Usb;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using DirectTestMode.ViewModel;
using LinkTest.Model;

namespace LinkTest.ViewModel
{
    /// <summary>
    /// Persistent state lives in Service.Configuration; the fields below hold the current lists,
    /// selections and visibilities for binding, and their private setters raise no change
    /// notification, so every reload ends with explicit RaisePropertyChanged calls.
    /// </summary>
    internal class ConnectionSettingViewModel : Applications.Shared.ViewModel.ViewModelBase, IDisposable
    {
        private InterfaceItem selectedInterface;
        private DongleTypeItem selectedDongleType;
        private BaudrateItem selectedBaudrate;
        private CommunicationHandshakeItem selectedHandshake;
        private CommunicationParityItem selectedParity;
        private ObservableCollection<InterfaceItem> interfaceList;
        private bool interfaceEnabled;
        private Visibility separatorEnabled;
        private List<DongleTypeItem> dongleTypeList;
        private Visibility dongleTypeEnabled;
        private List<BaudrateItem> baudrateList;
        private Visibility baudrateEnabled;
        private List<CommunicationHandshakeItem> handshakeList;
        private Visibility handshakeEnabled;
        private List<CommunicationParityItem> parityList;
        private Visibility parityEnabled;
        private ICommand commandRefresh;
        private ICommand commandOk;

        public ObservableCollection<InterfaceItem> InterfaceList
        {
            get { return interfaceList; }
            private set { interfaceList = value; }
        }

        public InterfaceItem Interface
        {
            get { return selectedInterface; }
            // Writes the chosen identifier to the configuration, or the gacy.bect(18879) value
            // when cleared, then rebuilds the dependent lists; dongle types reload first because
            // ReloadSerialSettings reads the DongleType that ReloadDongleTypes selects.
            set
            {
                selectedInterface = value;
                if (selectedInterface != null)
                    Service.Configuration.InterfaceIdentifier = selectedInterface.Interface.Identifier;
                else
                    Service.Configuration.InterfaceIdentifier = gacy.bect(18879);
                ReloadDongleTypes();
                ReloadSerialSettings();
            }
        }

        public bool InterfaceEnabled
        {
            get { return interfaceEnabled; }
            private set { interfaceEnabled = value; }
        }

        public Visibility SeparatorEnabled
        {
            get { return separatorEnabled; }
            private set { separatorEnabled = value; }
        }

        public List<DongleTypeItem> DongleTypeList
        {
            get { return dongleTypeList; }
            private set { dongleTypeList = value; }
        }

        public Visibility DongleTypeEnabled
        {
            get { return dongleTypeEnabled; }
            private set { dongleTypeEnabled = value; }
        }

        public DongleTypeItem DongleType
        {
            get { return selectedDongleType; }
            // A null selection leaves the stored dongle type unchanged, but the serial lists are
            // rebuilt either way, since whether they are shown depends on the dongle type.
            set
            {
                selectedDongleType = value;
                if (selectedDongleType != null)
                    Service.Configuration.InterfaceSettings.DongleType = selectedDongleType.DongleType;
                ReloadSerialSettings();
            }
        }

        public List<BaudrateItem> BaudrateList
        {
            get { return baudrateList; }
            private set { baudrateList = value; }
        }

        public Visibility BaudrateEnabled
        {
            get { return baudrateEnabled; }
            private set { baudrateEnabled = value; }
        }

        public BaudrateItem Baudrate
        {
            get { return selectedBaudrate; }
            set
            {
                // ReloadSerialSettings assigns null when the serial lists are hidden; the guard
                // keeps the last stored baudrate in the configuration instead of clearing it, so
                // it is reselected when the lists return.
                selectedBaudrate = value;
                if (selectedBaudrate != null)
                {
                    Service.Configuration.InterfaceSettings.Baudrate = value.Baudrate;
                }
            }
        }

        public List<CommunicationHandshakeItem> HandshakeList
        {
            get { return handshakeList; }
            private set { handshakeList = value; }
        }

        public Visibility HandshakeEnabled
        {
            get { return handshakeEnabled; }
            private set { handshakeEnabled = value; }
        }

        public CommunicationHandshakeItem Handshake
        {
            get { return selectedHandshake; }
            set
            {
                // Same null handling as Baudrate: hiding the list does not erase the stored
                // handshake.
                selectedHandshake = value;
                if (selectedHandshake != null)
                {
                    Service.Configuration.InterfaceSettings.Handshake = value.Handshake;
                }
            }
        }

        public List<CommunicationParityItem> ParityList
        {
            get { return parityList; }
            private set { parityList = value; }
        }

        public Visibility ParityEnabled
        {
            get { return parityEnabled; }
            private set { parityEnabled = value; }
        }

        public CommunicationParityItem Parity
        {
            get { return selectedParity; }
            set
            {
                // Same null handling as Baudrate: hiding the list does not erase the stored
                // parity.
                selectedParity = value;
                if (selectedParity != null)
                {
                    Service.Configuration.InterfaceSettings.Parity = value.Parity;
                }
            }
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

        public ConnectionSettingViewModel()
        {
            // Init runs before the commands are created, so the lists and selections exist by the
            // time the view reads any property.
            Init();
            CommandRefresh = new RelayCommand(ExecuteCommandRefresh, parameter => gacz.bect(0) != 0);
            // The OK command expects the dialog Window as its parameter; ExecuteCommandOkParameter
            // converts it with an as cast.
            CommandOk = new RelayCommand(ExecuteCommandOkParameter, parameter => gacz.bect(0) != 0);
        }

        /// <summary>
        /// Rebuilds the interface list from scratch and also serves as the refresh handler, so it
        /// replaces every list rather than editing the old ones.
        /// </summary>
        private void Init()
        {
            List<IInterface> interfaces = Service.GetInterfaceList();
            if (interfaces.Any())
            {
                InterfaceList = new ObservableCollection<InterfaceItem>();
                foreach (IInterface interf in interfaces)
                    InterfaceList.Add(new InterfaceItem(interf));
                // The default is the item at index gacz.bect(2); the loop then replaces it with
                // the interface whose identifier equals the stored one, and the last match wins
                // because the loop never breaks. Example: if the stored identifier equals the
                // third interface's, the third is selected; with no match the default stays.
                InterfaceItem selected = InterfaceList[gacz.bect(2)];
                foreach (InterfaceItem interfaceItem in InterfaceList)
                    if (Service.Configuration.InterfaceIdentifier != null && interfaceItem.Interface.Identifier == Service.Configuration.InterfaceIdentifier)
                        selected = interfaceItem;
                // Assigning through the property, not the field, writes the identifier back to the
                // configuration and cascades the dongle and serial reloads.
                Interface = selected;
                InterfaceEnabled = gacz.bect(0) != 0;
            }
            else
            {
                // With no interfaces the list is still replaced by an empty collection so no stale
                // entries remain, and Interface = null writes the fallback identifier to the
                // configuration.
                InterfaceList = new ObservableCollection<InterfaceItem>();
                Interface = null;
                InterfaceEnabled = gacz.bect(2) != 0;
            }
            // These three notifications come only after the list, selection and enabled flag are
            // all assigned, since the private setters announce nothing themselves.
            RaisePropertyChanged(gacy.bect(18881));
            RaisePropertyChanged(gacy.bect(18544));
            RaisePropertyChanged(gacy.bect(19330));
            ReloadDongleTypes();
            ReloadSerialSettings();
        }

        /// <summary>
        /// Chooses the dongle types offered by the concrete interface class: one entry for USB, six
        /// for a comport, one for HID.
        /// </summary>
        private void ReloadDongleTypes()
        {
            if (Interface != null)
            {
                DongleTypeEnabled = (Visibility)gacz.bect(2);
                DongleTypeList = new List<DongleTypeItem>();
                if (Interface.Interface is InterfaceUsb)
                {
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20382), (LinkTest.Model.DongleType)gacz.bect(4)));
                }
                else if (Interface.Interface is InterfaceComport)
                {
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20386), (LinkTest.Model.DongleType)gacz.bect(2)));
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20415), (LinkTest.Model.DongleType)gacz.bect(0)));
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20469), (LinkTest.Model.DongleType)gacz.bect(1)));
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20440), (LinkTest.Model.DongleType)gacz.bect(3)));
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20382), (LinkTest.Model.DongleType)gacz.bect(4)));
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20246), (LinkTest.Model.DongleType)gacz.bect(18)));
                }
                else if (Interface.Interface is InterfaceHid)
                {
                    DongleTypeList.Add(new DongleTypeItem(gacy.bect(20440), (LinkTest.Model.DongleType)gacz.bect(3)));
                }
                // Same default-then-match selection as in Init, compared against the stored dongle
                // type; assigning DongleType writes it back and triggers ReloadSerialSettings.
                DongleTypeItem selected = DongleTypeList[gacz.bect(2)];
                foreach (DongleTypeItem dongleTypeItem in DongleTypeList)
                    if (dongleTypeItem.DongleType == Service.Configuration.InterfaceSettings.DongleType)
                        selected = dongleTypeItem;
                DongleType = selected;
            }
            else
            {
                // Without an interface the dongle list and selection are left as they were and
                // only hidden; SeparatorEnabled is changed in this branch alone.
                SeparatorEnabled = (Visibility)gacz.bect(1);
                DongleTypeEnabled = (Visibility)gacz.bect(1);
            }
            // These four notifications follow both branches, so the view rereads the list,
            // selection and visibilities whichever path ran.
            RaisePropertyChanged(gacy.bect(20259));
            RaisePropertyChanged(gacy.bect(20301));
            RaisePropertyChanged(gacy.bect(20270));
            RaisePropertyChanged(gacy.bect(20287));
        }

        /// <summary>
        /// Each of the three blocks below repeats one test, a comport interface with a dongle type
        /// equal to gacz.bect(4), and either builds and selects its list or empties, hides and
        /// nulls it; because the setters ignore null, hiding leaves the stored serial values
        /// untouched.
        /// </summary>
        private void ReloadSerialSettings()
        {
            // The && order means DongleType is read only once Interface is known to be a non-null
            // comport.
            if (Interface != null && Interface.Interface is InterfaceComport && (int)DongleType.DongleType == gacz.bect(4))
            {
                BaudrateEnabled = (Visibility)gacz.bect(2);
                BaudrateList = new List<BaudrateItem>();
                BaudrateList.Add(new BaudrateItem(gacz.bect(19)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(20)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(21)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(22)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(23)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(24)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(25)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(26)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(27)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(28)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(29)));
                BaudrateList.Add(new BaudrateItem(gacz.bect(30)));
                // The default is the element at index gacz.bect(31) of the twelve just added; a
                // stored baudrate equal to any entry replaces it.
                BaudrateItem selectedRate = BaudrateList[gacz.bect(31)];
                foreach (BaudrateItem baudrateItem in BaudrateList)
                    if (baudrateItem.Baudrate == Service.Configuration.InterfaceSettings.Baudrate)
                        selectedRate = baudrateItem;
                Baudrate = selectedRate;
            }
            else
            {
                BaudrateEnabled = (Visibility)gacz.bect(1);
                // Replaced with an empty list rather than kept, so a hidden control has nothing
                // stale to bind to.
                BaudrateList = new List<BaudrateItem>();
                Baudrate = null;
            }
            RaisePropertyChanged(gacy.bect(20316));
            RaisePropertyChanged(gacy.bect(20341));
            RaisePropertyChanged(gacy.bect(20325));

            if (Interface != null && Interface.Interface is InterfaceComport && (int)DongleType.DongleType == gacz.bect(4))
            {
                HandshakeEnabled = (Visibility)gacz.bect(2);
                HandshakeList = new List<CommunicationHandshakeItem>();
                HandshakeList.Add(new CommunicationHandshakeItem((System.IO.Ports.Handshake)gacz.bect(2)));
                HandshakeList.Add(new CommunicationHandshakeItem((System.IO.Ports.Handshake)gacz.bect(1)));
                HandshakeList.Add(new CommunicationHandshakeItem((System.IO.Ports.Handshake)gacz.bect(0)));
                HandshakeList.Add(new CommunicationHandshakeItem((System.IO.Ports.Handshake)gacz.bect(3)));
                // Same default-then-match selection as the baudrate, compared against the stored
                // System.IO.Ports.Handshake value.
                CommunicationHandshakeItem selectedHandshakeItem = HandshakeList[gacz.bect(2)];
                foreach (CommunicationHandshakeItem handshakeItem in HandshakeList)
                    if (handshakeItem.Handshake == Service.Configuration.InterfaceSettings.Handshake)
                        selectedHandshakeItem = handshakeItem;
                Handshake = selectedHandshakeItem;
            }
            else
            {
                HandshakeEnabled = (Visibility)gacz.bect(1);
                HandshakeList = new List<CommunicationHandshakeItem>();
                Handshake = null;
            }
            RaisePropertyChanged(gacy.bect(20102));
            RaisePropertyChanged(gacy.bect(20108));
            RaisePropertyChanged(gacy.bect(20126));

            if (Interface != null && Interface.Interface is InterfaceComport && (int)DongleType.DongleType == gacz.bect(4))
            {
                ParityEnabled = (Visibility)gacz.bect(2);
                ParityList = new List<CommunicationParityItem>();
                // Five System.IO.Ports.Parity entries are offered, one more than the handshake
                // list, chosen with the same default-then-match rule.
                ParityList.Add(new CommunicationParityItem((System.IO.Ports.Parity)gacz.bect(2)));
                ParityList.Add(new CommunicationParityItem((System.IO.Ports.Parity)gacz.bect(1)));
                ParityList.Add(new CommunicationParityItem((System.IO.Ports.Parity)gacz.bect(0)));
                ParityList.Add(new CommunicationParityItem((System.IO.Ports.Parity)gacz.bect(3)));
                ParityList.Add(new CommunicationParityItem((System.IO.Ports.Parity)gacz.bect(4)));
                CommunicationParityItem selectedParityItem = ParityList[gacz.bect(2)];
                foreach (CommunicationParityItem parityItem in ParityList)
                    if (parityItem.Parity == Service.Configuration.InterfaceSettings.Parity)
                        selectedParityItem = parityItem;
                Parity = selectedParityItem;
            }
            else
            {
                ParityEnabled = (Visibility)gacz.bect(1);
                ParityList = new List<CommunicationParityItem>();
                Parity = null;
            }
            RaisePropertyChanged(gacy.bect(20143));
            RaisePropertyChanged(gacy.bect(20150));
            RaisePropertyChanged(gacy.bect(20157));
        }

        /// <summary>
        /// Saves before closing so the configuration is persisted regardless of how the caller
        /// treats the result; DialogResult carries the outcome back to the ShowDialog caller.
        /// </summary>
        private void ExecuteCommandOk(Window window)
        {
            Service.SaveConfiguration();
            window.DialogResult = gacz.bect(0) != 0;
            window.Close();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Re-enumerates the interfaces; because every selection was already written to
        /// Service.Configuration, Init reselects the same interface, dongle type and serial
        /// settings if they are still offered.
        /// </summary>
        private void ExecuteCommandRefresh(object parameter)
        {
            Init();
        }

        private void ExecuteCommandOkParameter(object parameter)
        {
            // The view must bind the dialog window as the command parameter; any other object
            // becomes null through the as cast before reaching ExecuteCommandOk.
            ExecuteCommandOk(parameter as Window);
        }
    }
}
