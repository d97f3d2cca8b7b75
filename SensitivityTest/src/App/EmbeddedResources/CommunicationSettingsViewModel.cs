/*
 * Backs a communication settings dialog for a tester interface and a DUT interface. The tester and
 * DUT interface lists come from Model.Service, and each side preselects the entry whose identifier
 * matches the stored configuration. Every selection is written into Model.Service.Configuration by
 * its property setter as soon as it is made. Picking a DUT interface rebuilds the lists of
 * communication type, baud rate, handshake and parity, because which of these apply depends on the
 * interface's runtime type. Setters raise no change notifications, so the Update methods raise
 * them by hand; the OK command saves the configuration and closes the dialog window passed in as
 * the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Applications.Shared.ViewModel;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;
using Talralor.Bluetooth.DirectTestMode;
using Talralor.Bluetooth.Hci.Usb;
using System.Reflection;
using DirectTestMode.ViewModel;
using SensitivityTest.ViewModel;
using Model = SensitivityTest.Model;

namespace App.EmbeddedResources
{
    internal class CommunicationSettingsViewModel : ViewModelBase, IDisposable
    {
        protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing fields for the current selections. The setters copy each value into the shared
        /// configuration at once, so the configuration already holds the user's choices before OK
        /// saves it.
        /// </summary>
        private InterfaceItem testerInterface;
        private InterfaceItem dutInterface;
        private CommunicationTypeItem dutType;
        private CommunicationBaudrateItem dutBaudrate;
        private CommunicationHandshakeItem dutHandshake;
        private CommunicationParityItem dutParity;

        public ObservableCollection<InterfaceItem> TesterInterfaceList { get; private set; }
        public InterfaceItem TesterInterface
        {
            get { return testerInterface; }
            set
            {
                testerInterface = value;

                // A null selection sets the stored identifier to an empty string instead of
                // leaving the previous interface's identifier in place.
                if (testerInterface != null)
                {
                    Model.Service.Configuration.TesterInterfaceIdentifier = testerInterface.Interface.Identifier;
                }
                else
                {
                    Model.Service.Configuration.TesterInterfaceIdentifier = "";
                }
            }
        }
        public bool TesterInterfaceEnabled { get; private set; }

        public ObservableCollection<InterfaceItem> DutInterfaceList { get; private set; }
        public InterfaceItem DutInterface
        {
            get { return dutInterface; }
            set
            {
                dutInterface = value;

                if (dutInterface != null)
                {
                    Model.Service.Configuration.DutInterfaceIdentifier = dutInterface.Interface.Identifier;
                }
                else
                {
                    Model.Service.Configuration.DutInterfaceIdentifier = "";
                }

                // Changing the DUT interface rebuilds every DUT-dependent list and reselects its
                // entries from the stored configuration. That rebuild can overwrite stored
                // settings that the new interface does not offer.
                UpdateDutCommunicationType();
            }
        }
        public bool DutInterfaceEnabled { get; private set; }

        public Visibility SeparatorEnabled { get; private set; }

        public List<CommunicationTypeItem> DutTypeList { get; private set; }
        public Visibility DutTypeEnabled { get; private set; }
        public CommunicationTypeItem DutType
        {
            get { return dutType; }
            set 
            {
                dutType = value;
                // A null value changes only the field; the stored specification and protocol keep
                // their previous values. The baud rate, handshake and parity setters below follow
                // the same rule.
                if (value != null)
                { 
                    Model.Service.Configuration.DutInterfaceSettings.Specification = value.Specification;
                    Model.Service.Configuration.DutInterfaceSettings.Protocol = value.Protocol;
                }
            }
        }

        public List<CommunicationBaudrateItem> DutBaudrateList { get; private set; }
        public Visibility DutBaudrateEnabled { get; private set; }
        public CommunicationBaudrateItem DutBaudrate
        {
            get { return dutBaudrate; }
            set 
            {
                dutBaudrate = value;
                if (value != null)
                {
                    Model.Service.Configuration.DutInterfaceSettings.Baudrate = value.Baudrate;
                }
            }
        }

        public List<CommunicationHandshakeItem> DutHandshakeList { get; private set; }
        public Visibility DutHandshakeEnabled { get; private set; }
        public CommunicationHandshakeItem DutHandshake
        {
            get { return dutHandshake; }
            set 
            {
                dutHandshake = value;
                if (value != null)
                {
                    Model.Service.Configuration.DutInterfaceSettings.Handshake = value.Handshake;
                }
            }
        }

        public List<CommunicationParityItem> DutParityList { get; private set; }
        public Visibility DutParityEnabled { get; private set; }
        public CommunicationParityItem DutParity
        {
            get { return dutParity; }
            set 
            {
                dutParity = value;
                if (value != null)
                {
                    Model.Service.Configuration.DutInterfaceSettings.Parity = value.Parity;
                }
            }
        }

        public ICommand CommandRefreshTester { get; private set; }
        public ICommand CommandRefreshDut { get; private set; }
        public ICommand CommandOk { get; private set; }

        public CommunicationSettingsViewModel()
        {
            // Both sides are filled before the commands exist. UpdateDut also builds the DUT type,
            // baud rate, handshake and parity lists, so the dialog opens fully populated.
            UpdateTester();
            UpdateDut();

            // CanExecute always returns true, so none of these buttons is ever disabled.
            this.CommandRefreshTester = new RelayCommand(delegate(object o) { UpdateTester(); }, delegate(object o) { return true; });
            this.CommandRefreshDut = new RelayCommand(delegate(object o) { UpdateDut(); }, delegate(object o) { return true; });
            // The command parameter must be the dialog Window, because ExecuteCommandOk sets its
            // DialogResult and closes it.
            this.CommandOk = new RelayCommand(delegate(object o) { this.ExecuteCommandOk(o as Window); }, delegate(object o) { return true; });
        }
        private void UpdateTester()
        {
            List<IInterface> testerInterfaceList = Model.Service.GetTesterInterfaceList();

            // With no tester interfaces, the else branch leaves an empty collection rather than
            // null, so a bound list simply shows nothing.
            if (testerInterfaceList.Any())
            {
                // A new collection replaces the old one rather than being cleared. The view picks
                // it up only through the TesterInterfaceList notification raised at the end of
                // this method.
                TesterInterfaceList = new ObservableCollection<InterfaceItem>();
                foreach (var iface in testerInterfaceList)
                {
                    this.TesterInterfaceList.Add(new InterfaceItem(iface));
                }

                // Defaults to the first entry, and the loop replaces it with any entry whose
                // identifier matches the stored one; if several match, the last one wins. Example:
                // list [A, B, C] with stored identifier "B" selects B, and a stored identifier
                // matching none selects A.
                InterfaceItem tempTesterInterface = TesterInterfaceList[0];
                foreach (var iface in this.TesterInterfaceList)
                {
                    // When no identifier is stored, nothing can match and the first entry stays
                    // selected.
                    if (Model.Service.Configuration.TesterInterfaceIdentifier != null)
                    {
                        if (iface.Interface.Identifier == Model.Service.Configuration.TesterInterfaceIdentifier)
                        {
                            tempTesterInterface = iface;
                        }
                    }
                }
                // Going through the property writes the chosen identifier back, so a stale stored
                // identifier is replaced by the first interface's identifier.
                this.TesterInterface = tempTesterInterface;
                this.TesterInterfaceEnabled = true;
            }
            else
            {
                TesterInterfaceList = new ObservableCollection<InterfaceItem>();
                // Setting null through the property also sets the stored tester identifier to an
                // empty string.
                this.TesterInterface = null;
                this.TesterInterfaceEnabled = false;
            }

            // These notifications are the only way the view learns of the new list, selection and
            // enabled state.
            RaisePropertyChanged("TesterInterfaceList");
            RaisePropertyChanged("TesterInterface");
            RaisePropertyChanged("TesterInterfaceEnabled");
        }
        /// <summary>
        /// Works like UpdateTester for the DUT side, then rebuilds the settings that depend on the
        /// selected DUT interface.
        /// </summary>
        private void UpdateDut()
        {
            List<IInterface> dutInterfaceList = Model.Service.GetDutInterfaceList();

            if (dutInterfaceList.Any())
            {
                DutInterfaceList = new ObservableCollection<InterfaceItem>();
                foreach (var iface in dutInterfaceList)
                {
                    this.DutInterfaceList.Add(new InterfaceItem(iface));
                }

                InterfaceItem tempDutInterface = DutInterfaceList[0];
                foreach (var iface in DutInterfaceList)
                {
                    if (Model.Service.Configuration.DutInterfaceIdentifier != null)
                    {
                        if (iface.Interface.Identifier == Model.Service.Configuration.DutInterfaceIdentifier)
                        {
                            tempDutInterface = iface;
                        }
                    }
                }
                // The DutInterface setter already calls UpdateDutCommunicationType; this also
                // happens in the empty branch, where it is set to null.
                this.DutInterface = tempDutInterface;
                this.DutInterfaceEnabled = true;
            }
            else
            {
                DutInterfaceList = new ObservableCollection<InterfaceItem>();
                this.DutInterface = null;
                this.DutInterfaceEnabled = false;
            }

            RaisePropertyChanged("DutInterfaceList");
            RaisePropertyChanged("DutInterface");
            RaisePropertyChanged("DutInterfaceEnabled");
            // This rebuilds the dependent lists a second time, after the interface notifications
            // above have been raised.
            UpdateDutCommunicationType();
        }
        /// <summary>
        /// Rebuilds the type list every time. The baud rate, handshake and parity lists are rebuilt
        /// only for a COM port; otherwise they are just hidden.
        /// </summary>
        private void UpdateDutCommunicationType()
        {
            DutTypeList = new List<CommunicationTypeItem>();
            if (dutInterface != null)
            {
                // This is an exact type comparison, so a subclass of InterfaceComport gets no H4
                // or TFP entries. The baud rate, handshake and parity checks below use "is" and do
                // accept subclasses.
                if (dutInterface.Interface.GetType() == typeof(InterfaceComport))
                {
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (H4)", Protocol.H4, Specification.Specification10));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (H4)", Protocol.H4, Specification.Specification20));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (H4)", Protocol.H4, Specification.Specification21));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (TFP)", Protocol.TFP, Specification.Specification10));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (TFP)", Protocol.TFP, Specification.Specification20));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (TFP)", Protocol.TFP, Specification.Specification21));
                }
                // A COM port ends up with nine entries (H4, TFP and H5, each for three
                // specifications). A USB interface gets only the three H5 entries, and any other
                // type, for example InterfaceHid, gets none.
                if (dutInterface.Interface.GetType() == typeof(InterfaceComport) || dutInterface.Interface.GetType() == typeof(InterfaceUsb))
                {
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (H5)", Protocol.HCI_DTM, Specification.Specification10));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (H5)", Protocol.HCI_DTM, Specification.Specification20));
                    DutTypeList.Add(new CommunicationTypeItem("DirectTestMode (H5)", Protocol.HCI_DTM, Specification.Specification21));
                }
            }
            // Matches on both specification and protocol. Example: a stored TFP with
            // Specification20 on a USB interface matches nothing, so the first H5 entry with
            // Specification10 is selected and written back, replacing the stored protocol.
            if (DutTypeList.Count > 0)
            {
                this.DutTypeEnabled = Visibility.Visible;
                CommunicationTypeItem tempDutType = DutTypeList[0];
                foreach (var type in DutTypeList)
                {
                    if (type.Specification == Model.Service.Configuration.DutInterfaceSettings.Specification && type.Protocol == Model.Service.Configuration.DutInterfaceSettings.Protocol)
                    {
                        tempDutType = type;
                    }
                }
                // The setter writes the chosen specification and protocol into the DUT settings.
                DutType = tempDutType;
            }
            else
            {
                // With an empty list, the dutType field keeps its previous selection and the
                // configuration's specification and protocol stay unchanged.
                this.DutTypeEnabled = Visibility.Collapsed;
            }
            RaisePropertyChanged("DutTypeList");
            RaisePropertyChanged("DutTypeEnabled");
            RaisePropertyChanged("DutType");

            // Baud rate applies only to COM ports, including subclasses because of the "is" check.
            if (dutInterface != null && dutInterface.Interface is InterfaceComport)
            {
                this.DutBaudrateEnabled = Visibility.Visible;
                this.DutBaudrateList = new List<CommunicationBaudrateItem>();
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(300));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(1200));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(2400));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(4800));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(9600));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(19200));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(38400));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(57600));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(115200));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(230400));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(460800));
                this.DutBaudrateList.Add(new CommunicationBaudrateItem(921600));
                // Index 4 is the 9600 entry, which is the fallback. Example: a stored rate of
                // 14400 is not in the list, so 9600 is selected and written back over it.
                CommunicationBaudrateItem tempDutBaudrate = DutBaudrateList[4];
                foreach (var baudrate in DutBaudrateList)
                {
                    if (baudrate.Baudrate == Model.Service.Configuration.DutInterfaceSettings.Baudrate)
                    {
                        tempDutBaudrate = baudrate;
                    }
                }
                DutBaudrate = tempDutBaudrate;
            }
            else
            {
                // The old list and selection stay in place, only hidden, and the stored baud rate
                // is left untouched.
                this.DutBaudrateEnabled = Visibility.Collapsed;
            }
            RaisePropertyChanged("DutBaudrateList");
            RaisePropertyChanged("DutBaudrateEnabled");
            RaisePropertyChanged("DutBaudrate");

            if (dutInterface != null && dutInterface.Interface is InterfaceComport)
            {
                this.DutHandshakeEnabled = Visibility.Visible;
                this.DutHandshakeList = new List<CommunicationHandshakeItem>();
                this.DutHandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.None));
                this.DutHandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.RequestToSend));
                this.DutHandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.XOnXOff));
                this.DutHandshakeList.Add(new CommunicationHandshakeItem(System.IO.Ports.Handshake.RequestToSendXOnXOff));
                // Falls back to the first entry, Handshake.None, when the stored handshake is not
                // one of the four listed.
                CommunicationHandshakeItem tempDutHandshake = DutHandshakeList[0];
                foreach (var handshake in DutHandshakeList)
                {
                    if (handshake.Handshake == Model.Service.Configuration.DutInterfaceSettings.Handshake)
                    {
                        tempDutHandshake = handshake;
                    }
                }
                // Writes the selected handshake into the DUT settings, replacing a stored value
                // that matched none of the entries.
                DutHandshake = tempDutHandshake;
            }
            else
            {
                // As with baud rate, the old handshake list and stored value are kept but hidden.
                this.DutHandshakeEnabled = Visibility.Collapsed;
            }
            RaisePropertyChanged("DutHandshakeList");
            RaisePropertyChanged("DutHandshakeEnabled");
            RaisePropertyChanged("DutHandshake");

            if (dutInterface != null && dutInterface.Interface is InterfaceComport)
            {
                this.DutParityEnabled = Visibility.Visible;
                this.DutParityList = new List<CommunicationParityItem>();
                this.DutParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.None));
                this.DutParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Even));
                this.DutParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Odd));
                this.DutParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Mark));
                this.DutParityList.Add(new CommunicationParityItem(System.IO.Ports.Parity.Space));
                // Falls back to Parity.None, the first entry, if the stored parity is not listed.
                CommunicationParityItem tempDutParity = DutParityList[0];
                foreach (var parity in DutParityList)
                {
                    if (parity.Parity == Model.Service.Configuration.DutInterfaceSettings.Parity)
                    {
                        tempDutParity = parity;
                    }
                }
                // Writes the selected parity into the DUT settings through the setter.
                DutParity = tempDutParity;
            }
            else
            {
                // The old parity list and selection are kept but hidden; the stored parity is
                // unchanged.
                this.DutParityEnabled = Visibility.Collapsed;
            }
            RaisePropertyChanged("DutParityList");
            RaisePropertyChanged("DutParityEnabled");
            RaisePropertyChanged("DutParity");

            // The separator is hidden when there is no DUT interface or it is exactly
            // InterfaceHid. It is shown for COM, USB and any other interface type.
            if (dutInterface == null || dutInterface.Interface.GetType() == typeof(InterfaceHid))
            {
                this.SeparatorEnabled = Visibility.Collapsed;
            }
            else
            {
                this.SeparatorEnabled = Visibility.Visible;
            }
            RaisePropertyChanged("SeparatorEnabled");
        }
        /// <summary>
        /// Saves first, so the configuration is persisted even if closing the window fails.
        /// </summary>
        private void ExecuteCommandOk(Window window)
        {
            Model.Service.SaveConfiguration();

            // WPF allows DialogResult to be set only on a window opened with ShowDialog, and
            // setting it already ends the dialog.
            window.DialogResult = true;
            window.Close();
        }
        /// <summary>
        /// Releases nothing: this class opens no ports and subscribes to no events; it only fills
        /// lists and writes configuration values.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
