/*
 * Holds the application's process-wide BLE state: the logger, the chosen serial interface, the
 * active central with its peripheral manager, and the persisted configuration. Init must run
 * first: it sets Log, unlocks each stack's key manager, creates the data folders and loads
 * settings.json from the user data folder. GetInterfaceList enumerates candidate interfaces,
 * Activate builds a central for the chosen dongle type over one of them and wraps it in a new
 * MyPeripheralManager, and Deactivate disposes both and clears the state. SaveConfiguration writes
 * Configuration back to the same file LoadConfiguration reads.
 */
namespace LinkTest.Model
{
    using Talralor.BleLibrary.Extension;
    using Talralor.BleLibrary.Local;
    using Talralor.DotNETLibrary.Communication.Serial.Driver;
    using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
    using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
    using Talralor.DotNETLibrary.Log;
    using Talralor.Bluetooth.Connectivity.Testing;
    using Talralor.Bluetooth.Hci.Usb;
    using Applications.Shared.Model;
    using Applications.Shared.View;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Every member is static, so all callers share one Interface, Central, PeripheralManager and
    /// Configuration; Activate replaces them and Deactivate clears them.
    /// </summary>
    public static class Service
    {
        private static IInterface interfaceValue;

        /// <summary>
        /// Both LoadConfiguration and SaveConfiguration combine this name with UserDataFolderPath,
        /// so they always address the same file.
        /// </summary>
        private const string SettingsFileName = "settings.json";

        /// <summary>
        /// Null means not yet computed; after a failed lookup it holds an empty string instead.
        /// </summary>
        private static string applicationDataFolderPath;

        private static string userDataFolderPath;

        public static IInterface Interface
        {
            get
            {
                return interfaceValue;
            }
            private set
            {
                interfaceValue = value;
            }
        }

        /// <summary>
        /// Null until the first Activate that reaches a factory call, and set back to null by
        /// Deactivate.
        /// </summary>
        public static ICentral Central;

        /// <summary>
        /// Rebuilt by every Activate over the current Central and cleared by Deactivate.
        /// </summary>
        public static MyPeripheralManager PeripheralManager;

        private static Configuration configurationValue;

        public static Configuration Configuration
        {
            get
            {
                return configurationValue;
            }
            private set
            {
                configurationValue = value;
            }
        }

        /// <summary>
        /// Assigned only by Init; the NordicS140v7 branch of Activate writes to it, so Init must
        /// run before Activate.
        /// </summary>
        public static ILog Log;

        public static string ApplicationDataFolderPath
        {
            get
            {
                // The path is resolved once and cached, so later reads return the same string
                // without touching the helpers again.
                if (applicationDataFolderPath == null)
                {
                    try
                    {
                        applicationDataFolderPath = DirectoryHelper.GetCommonAppDataFolderPath() + AssemblyHelper.GetProductName() + @"\";
                    }
                    catch (Exception)
                    {
                        // On any exception the path becomes empty and is cached; since it is no
                        // longer null the lookup is not retried, and later Path.Combine calls
                        // yield paths relative to the working directory.
                        applicationDataFolderPath = "";
                    }
                }
                return applicationDataFolderPath;
            }
        }

        public static string UserDataFolderPath
        {
            get
            {
                // Same lazy, cache-once scheme as ApplicationDataFolderPath, but rooted at the
                // common documents folder; settings and per-dongle log folders live under this
                // path.
                if (userDataFolderPath == null)
                {
                    try
                    {
                        userDataFolderPath = DirectoryHelper.GetCommonDocumentsFolderPath() + AssemblyHelper.GetProductName() + @"\";
                    }
                    catch (Exception)
                    {
                        userDataFolderPath = "";
                    }
                }
                return userDataFolderPath;
            }
        }

        public static void Init()
        {
            // The logger is named after the product, the same name that forms the last segment of
            // both data folder paths.
            ILog log = LogManager.GetLogger(AssemblyHelper.GetProductName());
            Log = log;

            const string KeyString = "YOUR_LICENSE_KEY";
            // Each stack's key manager is unlocked with the same key before any central is created
            // in Activate.
            Talralor.BleLibrary.BlueGiga.KeyManager.Unlock(KeyString);
            Talralor.BleLibrary.Nordic.S132v5.KeyManager.Unlock(KeyString);
            Talralor.BleLibrary.Nordic.S132v7.KeyManager.Unlock(KeyString);
            Talralor.BleLibrary.Nordic.S140v7.KeyManager.Unlock(KeyString);
            Talralor.BleLibrary.Hci.KeyManager.Unlock(KeyString);
            Talralor.BleLibrary.BriraVo.KeyManager.Unlock(KeyString);

            try
            {
                // Creation errors are swallowed; if the user folder is missing, LoadConfiguration
                // falls back to defaults and SaveConfiguration will throw.
                Directory.CreateDirectory(ApplicationDataFolderPath);
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.CreateDirectory(UserDataFolderPath);
            }
            catch (Exception)
            {
            }
            // Runs last because it reads from UserDataFolderPath, which the steps above resolve
            // and create.
            LoadConfiguration();
        }

        public static List<IInterface> GetInterfaceList()
        {
            // A fresh list is built on each call, with HID entries first, then USB, then comports.
            List<IInterface> interfaceList = new List<IInterface>();
            // Only HID devices matching the two numeric IDs given here are listed.
            foreach (InterfaceHid i in InterfaceHid.GetList(0x1E77, 0x8108, null))
            {
                interfaceList.Add(i);
            }
            foreach (InterfaceUsb i in InterfaceUsb.GetList())
            {
                interfaceList.Add(i);
            }
            foreach (InterfaceComport i in InterfaceComport.GetList())
            {
                interfaceList.Add(i);
            }
            return interfaceList;
        }

        /// <summary>
        /// The settings argument is read only by the NordicS140v7 tester step and the Hci comport
        /// branch, so other types never touch it.
        /// </summary>
        public static void Activate(DongleType type, IInterface @interface, InterfaceSettings settings)
        {
            string logpath = null;

            // Assigned before the dongle check, so Interface holds the new value even when a case
            // throws.
            Interface = @interface;
            switch (type)
            {
                case DongleType.BlueGiga:
                    // An exact type comparison, so a subclass of InterfaceComport would take the
                    // throw branch.
                    if (@interface.GetType() == typeof(InterfaceComport))
                    {
                        Central = Talralor.BleLibrary.BlueGiga.CentralFactory.GetCentral(((InterfaceComport)@interface).Port);
                    }
                    else
                    {
                        throw new Exception("Currently only comport interface is supported.");
                    }

                    // These are static library settings, assigned after the central is created;
                    // all four scan parameters end with the same value.
                    Talralor.BleLibrary.BlueGiga.BleConfiguration.SearchScanWindow = 0x0020;
                    Talralor.BleLibrary.BlueGiga.BleConfiguration.SearchScanInterval = 0x0020;
                    Talralor.BleLibrary.BlueGiga.BleConfiguration.ConnectScanWindow = 0x0020;
                    Talralor.BleLibrary.BlueGiga.BleConfiguration.ConnectScanInterval = 0x0020;
                    break;

                case DongleType.NordicS132v5:
                    logpath = Path.Combine(UserDataFolderPath, "Nordic_v5");

                    if (@interface.GetType() == typeof(InterfaceComport))
                    {
                        Central = Talralor.BleLibrary.Nordic.S132v5.CentralFactory.GetCentral(((InterfaceComport)@interface).Port, logpath);
                    }
                    else
                    {
                        throw new Exception("Currently only comport interface is supported.");
                    }

                    // The search window is set before the UUIDs are registered and the other three
                    // scan values after; the registrations use the Central created just above, so
                    // they must follow GetCentral.
                    Talralor.BleLibrary.Nordic.S132v5.BleConfiguration.SearchScanWindow = 0x0020;

                    // Demonstration on how to register a custom service uuid
                    Talralor.BleLibrary.Nordic.S132v5.UuidManager.RegisterUuid(Central, new Uuid("0C821801-CDA7-4EF0-AD00-999C2FC04FE0"));
                    Talralor.BleLibrary.Nordic.S132v5.UuidManager.RegisterUuid(Central, new Uuid("050FE939-37F5-40E5-AA81-F60E3ED11001"));

                    Talralor.BleLibrary.Nordic.S132v5.BleConfiguration.SearchScanInterval = 0x0020;
                    Talralor.BleLibrary.Nordic.S132v5.BleConfiguration.ConnectScanWindow = 0x0020;
                    Talralor.BleLibrary.Nordic.S132v5.BleConfiguration.ConnectScanInterval = 0x0020;
                    break;

                case DongleType.NordicS132v7:
                    logpath = Path.Combine(UserDataFolderPath, "Nordic_v7_S132");

                    if (@interface.GetType() == typeof(InterfaceComport))
                    {
                        Central = Talralor.BleLibrary.Nordic.S132v7.CentralFactory.GetCentral(((InterfaceComport)@interface).Port, logpath);
                    }
                    else
                    {
                        throw new Exception("Currently only comport interface is supported.");
                    }

                    Talralor.BleLibrary.Nordic.S132v7.BleConfiguration.SearchScanWindow = 0x0020;

                    // Demonstration on how to register a custom service uuid
                    Talralor.BleLibrary.Nordic.S132v7.UuidManager.RegisterUuid(Central, new Uuid("0C821801-CDA7-4EF0-AD00-999C2FC04FE0"));
                    Talralor.BleLibrary.Nordic.S132v7.UuidManager.RegisterUuid(Central, new Uuid("050FE939-37F5-40E5-AA81-F60E3ED11001"));

                    Talralor.BleLibrary.Nordic.S132v7.BleConfiguration.SearchScanInterval = 0x0020;
                    Talralor.BleLibrary.Nordic.S132v7.BleConfiguration.ConnectScanWindow = 0x0020;
                    Talralor.BleLibrary.Nordic.S132v7.BleConfiguration.ConnectScanInterval = 0x0020;
                    break;

                case DongleType.NordicS140v7:
                    logpath = Path.Combine(UserDataFolderPath, "Nordic_v7_S140");

                    if (@interface.GetType() == typeof(InterfaceComport))
                    {
                        Central = Talralor.BleLibrary.Nordic.S140v7.CentralFactory.GetCentral(((InterfaceComport)@interface).Port, logpath);
                    }
                    else if (@interface.GetType() == typeof(InterfaceHid))
                    {
                        // Unlike the comport branch, which passes only the Port, the whole HID
                        // interface is handed to the factory.
                        Central = Talralor.BleLibrary.Nordic.S140v7.CentralFactory.GetCentral(@interface, logpath);
                    }
                    else
                    {
                        throw new Exception("Currently only comport interface is supported.");
                    }

                    Talralor.BleLibrary.Nordic.S140v7.BleConfiguration.SearchScanWindow = 0x0020;

                    // Reads the library's MaxRawPacketSent setting for the log line; fails if Init
                    // has not set Log.
                    Log.Info(string.Format("ATT_MTU: 247, RAW Channel TX Tries: {0}", Talralor.BleLibrary.Nordic.S140v7.BleConfiguration.MaxRawPacketSent));

                    // Demonstration on how to register a custom service uuid
                    Talralor.BleLibrary.Nordic.S140v7.UuidManager.RegisterUuid(Central, new Uuid("0C821801-CDA7-4EF0-AD00-999C2FC04FE0"));
                    Talralor.BleLibrary.Nordic.S140v7.UuidManager.RegisterUuid(Central, new Uuid("050FE939-37F5-40E5-AA81-F60E3ED11001"));

                    Talralor.BleLibrary.Nordic.S140v7.BleConfiguration.SearchScanInterval = 0x0020;
                    Talralor.BleLibrary.Nordic.S140v7.BleConfiguration.ConnectScanWindow = 0x0020;
                    Talralor.BleLibrary.Nordic.S140v7.BleConfiguration.ConnectScanInterval = 0x0020;

                    // The cast expects the S140v7 central type produced by both branches above;
                    // the tester is created only when the transport's hardware ID equals this
                    // value, and settings must be non-null here.
                    if (((Talralor.BleLibrary.Nordic.S140v7.Local.Central)Central).HostAdapter.Softdevice.Transport.HardwareInfo.Id == 0x4939)
                    {
                        // The tester works on the same transport as the central, configured with
                        // the Cooling, RfMode and RfAttenuation values from settings.
                        ITester tester = new Tester(((Talralor.BleLibrary.Nordic.S140v7.Local.Central)Central).HostAdapter.Softdevice.Transport, settings.Cooling);
                        tester.SetRfMode((RfMode)settings.RfMode);

                        int actualRfAttenuation;
                        tester.SetRfAttenuation(settings.RfAttenuation, out actualRfAttenuation);
                    }

                    break;

                case DongleType.Hci:
                    logpath = Path.Combine(UserDataFolderPath, "Hci");

                    // This case uses an as-cast, so subclasses of InterfaceComport and
                    // InterfaceUsb are accepted, unlike the exact type checks in the other cases.
                    InterfaceComport comport = @interface as InterfaceComport;
                    if (comport != null)
                    {
                        // The only factory call that takes baud rate, parity and handshake from
                        // settings.
                        Central = Talralor.BleLibrary.Hci.CentralFactory.GetCentral(comport, settings.Baudrate, settings.Parity, settings.Handshake, logpath);
                    }
                    else
                    {
                        InterfaceUsb usb = @interface as InterfaceUsb;
                        if (usb != null)
                        {
                            // The shared USB interface is rewrapped as the Hci library's own
                            // InterfaceUsb over the same Device.
                            Central = Talralor.BleLibrary.Hci.CentralFactory.GetCentral(new Talralor.BleLibrary.Hci.InterfaceUsb(usb.Device), logpath);
                        }
                        else
                        {
                            throw new Exception("Currently only comport interface is supported.");
                        }
                    }

                    Talralor.BleLibrary.Hci.BleConfiguration.SearchScanWindow = 0x0020;
                    Talralor.BleLibrary.Hci.BleConfiguration.SearchScanInterval = 0x0020;
                    Talralor.BleLibrary.Hci.BleConfiguration.ConnectScanWindow = 0x0020;
                    Talralor.BleLibrary.Hci.BleConfiguration.ConnectScanInterval = 0x0020;
                    break;

                case DongleType.BriraVo:
                    // Unlike the other cases, no scan parameters are set for this dongle type.
                    logpath = Path.Combine(UserDataFolderPath, @"NRF51x22");

                    if(@interface.GetType() == typeof(InterfaceComport))
                    {
                        Central = Talralor.BleLibrary.BriraVo.CentralFactory.GetCentral(((InterfaceComport)@interface).Port, logpath);
                    }
                    else
                    {
                        throw new Exception("Currently only comport interface is supported.");
                    }
                    break;

                // Any other type leaves Central as it was and logpath null, so the folder step is
                // skipped and the new manager wraps the previous Central.
                default:
                    break;
            }
            // The log folder is created after the factory has already received its path; creation
            // errors are ignored.
            if ((logpath != null) && (!Directory.Exists(logpath)))
            {
                try
                {
                    Directory.CreateDirectory(logpath);
                }
                catch (Exception)
                {

                }
            }

            // Wraps whichever Central the switch produced.
            PeripheralManager = new MyPeripheralManager(Central);
        }

        public static void Deactivate()
        {
            if (PeripheralManager != null)
            {
                // The manager is disposed before the central because it was constructed over it.
                PeripheralManager.Dispose();
                PeripheralManager = null;
            }
            if (Central != null)
            {
                Central.Dispose();
                Central = null;
            }
            // With the null checks, a repeated call only clears Interface again.
            Interface = null;
        }

        private static void LoadConfiguration()
        {
            try
            {
                using (StreamReader file = File.OpenText(Path.Combine(UserDataFolderPath, SettingsFileName)))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                    // A file that deserializes to null is turned into an exception so it takes the
                    // same fallback as a missing or malformed file.
                    Configuration = (Configuration)serializer.Deserialize(file, typeof(Configuration)) ?? throw new InvalidDataException();
                }
            }
            catch (Exception)
            {
                // Any failure yields a default Configuration whose InterfaceIdentifier comes from
                // a comport interface named "COM".
                Configuration = new Configuration();
                Configuration.InterfaceIdentifier = new InterfaceComport("COM", null).Identifier;
            }
        }

        public static void SaveConfiguration()
        {
            // File.CreateText overwrites any existing file; unlike loading, exceptions here reach
            // the caller.
            using (StreamWriter file = File.CreateText(Path.Combine(UserDataFolderPath, SettingsFileName)))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                serializer.Serialize(file, Configuration);
            }
        }
    }
}
