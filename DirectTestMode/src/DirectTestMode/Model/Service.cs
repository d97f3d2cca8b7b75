/*
 * Holds the single active connection and the saved configuration as static state. Init creates the
 * data folders and loads the JSON configuration. GetInterfaceList gathers candidate HID, USB and
 * serial interfaces. Activate builds a device and its SingleControl for a chosen interface, and
 * Deactivate disposes them. SaveConfiguration writes Configuration back to the file it was loaded
 * from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

using Talralor.Bluetooth.DirectTestMode;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Usb;

using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;

using Talralor.DotNETLibrary.Log;

using Applications.Shared.Model;
using Applications.Shared.Model.DirectTestMode;

using DirectTestMode.ViewModel;

using Newtonsoft.Json;


namespace DirectTestMode.Model
{    
    public static class Service
    {
        private const string CONFIGURATION_FILE = "settings.json";

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IInterface Interface{get;private set;}

        public static IDevice Device{get;private set;}

        public static SingleControl SingleControl{get;private set;}

        public static Configuration Configuration{get;private set;}


        /// <summary>
        /// Computed once and cached. If the lookup throws, an empty string is cached instead, so
        /// the lookup is not retried.
        /// </summary>
        public static string ApplicationDataFolderPath 
        {
            get
            {
                if (applicationDataFolderPath == null)
                {
                    try
                    {
                        applicationDataFolderPath = DirectoryHelper.GetCommonAppDataFolderPath() + @"\Direct Test Mode";
                    }
                    catch (Exception)
                    {
                        applicationDataFolderPath = "";
                    }                    
                }

                return applicationDataFolderPath;
            }
        }
        private static string applicationDataFolderPath;

        /// <summary>
        /// Cached the same way. When the path is empty, Path.Combine leaves only the file name, so
        /// settings.json is read and written relative to the working directory.
        /// </summary>
        public static string UserDataFolderPath
        {
            get
            {
                if (userDataFolderPath == null)
                {
                    try
                    {
                        userDataFolderPath = DirectoryHelper.GetCommonDocumentsFolderPath() + @"\Direct Test Mode";
                    }
                    catch (Exception)
                    {
                        userDataFolderPath = "";
                    }                    
                }

                return userDataFolderPath;
            }
        }
        private static string userDataFolderPath;


        public static void Init()
        {
            KeyManager.Unlock("<LICENSE-KEY>"); // DirectTestMode.exe

            try
            {
                // Failures are ignored here. A missing folder shows up later: loading falls back
                // to defaults, and saving throws.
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

            // After this call Configuration is never null, because any load failure installs
            // defaults. Code that reads Configuration therefore depends on Init having run.
            LoadConfiguration();
        }


        public static List<IInterface> GetInterfaceList()
        {
            List<IInterface> interfaceList = new List<IInterface>();                                    
            // HID interfaces with these vendor and product ids are kept only when their serial
            // ends in _DB or _OTA. All USB and serial-port interfaces are then appended without
            // filtering, after the HID ones.
            foreach (InterfaceHid interfaceHid in InterfaceHid.GetList(BluegigaUsbDevice.VID, BluegigaUsbDevice.PID))
            {
                String serial = interfaceHid.Serial;
                if (serial.EndsWith("_DB") || serial.EndsWith("_OTA"))
                {
                    interfaceList.Add(interfaceHid);
                }
            }
            interfaceList.AddRange(InterfaceUsb.GetList());
            interfaceList.AddRange(InterfaceComport.GetList());

            return interfaceList;
        }

        public static void Activate(IInterface @interface, InterfaceSettings settings)
        {            
            // Activate does not dispose a previously created device, so Deactivate must be called
            // before switching interfaces.
            Interface = @interface;

            // These are exact type comparisons. HID always uses ChCd and Bluetooth 4.0, and USB
            // uses ChStandard with the stored specification. Serial ports take protocol, baud
            // rate, handshake, parity and specification all from settings.
            if (@interface.GetType() == typeof(InterfaceHid))
            {
                Device = DeviceFactory.Create(Protocol.ChCd, @interface as InterfaceHid, Specification.Bluetooth40);
            }
            else if (@interface.GetType() == typeof(InterfaceUsb))
            {
                Device = DeviceFactory.Create(Protocol.ChStandard, @interface as InterfaceUsb, settings.Specification);
            }
            else
            {
                Device = DeviceFactory.Create(settings.Protocol, @interface as InterfaceComport, settings.Baudrate, settings.Handshake, settings.Parity, settings.Specification);
            }

            SingleControl = new SingleControl(Device);
        }

        public static void Deactivate()
        {
            // SingleControl is disposed before the Device it wraps. Each reference is set to null,
            // so calling this again does nothing.
            if (SingleControl != null)
            {                
                SingleControl.Dispose();

                SingleControl = null;
            }

            if (Device != null)
            {
                Device.Dispose();

                Device = null;
            }

            Interface = null;
        }


        private static void LoadConfiguration()
        {
            try
            {
                using (var stream = File.OpenText(Path.Combine(UserDataFolderPath, CONFIGURATION_FILE)))
                {                
                    JsonSerializer serializer = new JsonSerializer
                    { 
                        Formatting = Newtonsoft.Json.Formatting.Indented 
                    };
                  
                    // Deserialize returns null for an empty file. That case is turned into an
                    // exception so it takes the same default path as other failures.
                    Configuration = (Configuration)serializer.Deserialize(stream, typeof(Configuration));

                    if (Configuration == null)
                    {
                        throw new InvalidDataException();
                    }
                }
            }
            catch (Exception)
            {
              
                // Any failure, including a missing or malformed file, yields a configuration with
                // COM1 selected and an empty settings table.
                Configuration = new Configuration
                { 
                    InterfaceIdentifier = new InterfaceComport("COM1").Identifier 
                };
            }            
        }

        public static void SaveConfiguration()
        {
            // CreateText replaces the whole file. Unlike loading, errors such as a missing folder
            // propagate to the caller.
            using (StreamWriter stream = File.CreateText(Path.Combine(UserDataFolderPath, CONFIGURATION_FILE)))
            {                
                JsonSerializer serializer = new JsonSerializer
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                serializer.Serialize(stream, Configuration);
            }
        }
    }
}
