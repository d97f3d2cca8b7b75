/*
 * Static hub holding the application's shared state: the selected tester and DUT interfaces, the
 * devices opened on them, the TestControl built from both, and the persisted Configuration. Init
 * runs first: it creates the data folders and loads settings.json from the user data folder, and
 * until then Configuration is null. The list methods enumerate candidate interfaces. Activate
 * builds both devices and then the TestControl, and Deactivate disposes them in reverse order and
 * clears every reference. SaveConfiguration writes the Configuration back to the same file.
 */
using Applications.Shared.Model;
using Talralor.Bluetooth.DirectTestMode;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Usb;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;

namespace SensitivityTest.Model
{
    public static class Service
    {
        private const string settingsFileName = "settings.json";

        public static IInterface TesterInterface { get; private set; }
        public static IDevice Tester;

        public static IInterface DutInterface { get; private set; }
        public static IDevice DutDevice;

        public static TestControl TestControl;

        public static Configuration Configuration { get; private set; }
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string applicationDataFolderPath;

        /// <summary>
        /// Computed once and cached; if the lookup throws, the empty string is cached instead, and
        /// paths built from it become relative to the working directory.
        /// </summary>
        public static string ApplicationDataFolderPath
        {
            get
            {
                if (applicationDataFolderPath == null)
                {
                    try
                    {
                        applicationDataFolderPath = DirectoryHelper.GetCommonAppDataFolderPath() + @"\Talralor Testtool";
                    }
                    catch (Exception)
                    {
                        applicationDataFolderPath = "";
                    }
                }

                return applicationDataFolderPath;
            }
        }

        private static string userDataFolderPath;

        /// <summary>
        /// Same caching and empty-string fallback as ApplicationDataFolderPath; settings.json is
        /// read from and written to this folder.
        /// </summary>
        public static string UserDataFolderPath
        {
            get
            {
                if (userDataFolderPath == null)
                {
                    try
                    {
                        userDataFolderPath = DirectoryHelper.GetCommonDocumentsFolderPath() + @"\Talralor Testtool";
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
            // unlock KeyManager
            KeyManager.Unlock("YOUR_LICENSE_KEY");

            // create application data and user data folder if it does not exist
            try
            {
                // Failures are swallowed; if the user folder is missing, loading falls back to
                // defaults, but SaveConfiguration's File.CreateText will throw.
                Directory.CreateDirectory(ApplicationDataFolderPath);
            }
            catch (Exception) { }

            try
            {
                Directory.CreateDirectory(UserDataFolderPath);
            }
            catch (Exception) { }

            LoadConfiguration();
        }

        public static List<IInterface> GetTesterInterfaceList()
        {
            var interfaceList = new List<IInterface>();

            // Each HID interface returned is kept only if its serial ends in _0000 or _0001, the
            // same test Utility.GetText uses to label it LPG.
            foreach (var hidInterface in InterfaceHid.GetList(0x1915, 0xEEE2))
            {
                var serial = hidInterface.Serial;

                // LPG modules have interfaces with serial numbers that end with _0000 and _0001
                if (serial.EndsWith("_0000") || serial.EndsWith("_0001"))
                {
                    interfaceList.Add(hidInterface);
                }
            }

            return interfaceList;
        }

        public static List<IInterface> GetDutInterfaceList()
        {
            var interfaceList = new List<IInterface>();

            // COM ports are listed first, then USB interfaces; HID interfaces are not offered as
            // DUTs here, although Activate still has a branch for them.
            interfaceList.AddRange(InterfaceComport.GetList());
            interfaceList.AddRange(InterfaceUsb.GetList());

            return interfaceList;
        }

        public static void Activate(IInterface testerInterface, IInterface dutInterface, InterfaceSettings dutSettings)
        {
            TesterInterface = testerInterface;
            DutInterface = dutInterface;

            // Types are compared exactly. An HID DUT ignores dutSettings and gets the tester's
            // fixed Protocol.Three and Specification.V2. A USB DUT uses the stored protocol and
            // specification. Any other type is treated as a COM port and also receives baud rate,
            // handshake and parity.
            if (dutInterface.GetType() == typeof(InterfaceHid))
            {
                DutDevice = DeviceFactory.Create(Protocol.Three, dutInterface as InterfaceHid, Specification.V2);
            }
            else if (dutInterface.GetType() == typeof(InterfaceUsb))
            {
                DutDevice = DeviceFactory.Create(dutSettings.Protocol, dutInterface as InterfaceUsb, dutSettings.Specification);
            }
            else
            {
                DutDevice = DeviceFactory.Create(dutSettings.Protocol, dutInterface as InterfaceComport, dutSettings.Baudrate, dutSettings.Handshake, dutSettings.Parity, dutSettings.Specification);
            }

            // The tester interface is cast with as to InterfaceHid and always opened with
            // Protocol.Three and Specification.V2, independent of any settings.
            Tester = DeviceFactory.Create(Protocol.Three, testerInterface as InterfaceHid, Specification.V2);

            // Created last because it takes both devices; Deactivate disposes it before them.
            TestControl = new TestControl(Tester, DutDevice);
        }

        /// <summary>
        /// Every step checks for null, so calling this before Activate or twice in a row just
        /// leaves everything null.
        /// </summary>
        public static void Deactivate()
        {
            TestControl?.Dispose();
            TestControl = null;

            if (DutDevice != null)
            {
                DutDevice.Dispose();
                DutDevice = null;
            }

            if (Tester != null)
            {
                Tester.Dispose();
                Tester = null;
            }

            TesterInterface = null;
            DutInterface = null;
        }

        private static void LoadConfiguration()
        {
            try
            {
                // A missing file, unreadable JSON or a null result, such as from an empty file,
                // all end in the catch, which replaces the settings with a default whose DUT
                // identifier is that of COM1.
                using (var reader = File.OpenText(Path.Combine(UserDataFolderPath, settingsFileName)))
                {
                    Configuration = (Configuration) new JsonSerializer
                    {
                        Formatting = Formatting.Indented
                    }.Deserialize(reader, typeof(Configuration));

                    if (Configuration == null)
                    {
                        throw new InvalidDataException();
                    }
                }
            }
            catch (Exception)
            {
                // create new configuration when no settings file has been found or the settings could not be read
                Configuration = new Configuration
                {
                    DutInterfaceIdentifier = new InterfaceComport("COM1").Identifier
                };
            }
        }

        public static void SaveConfiguration()
        {
            // Overwrites any existing file; unlike loading, exceptions here reach the caller.
            using (var writer = File.CreateText(Path.Combine(UserDataFolderPath, settingsFileName)))
            {
                new JsonSerializer
                {
                    Formatting = Formatting.Indented
                }.Serialize(writer, Configuration);
            }
        }
    }
}
