/*
 * Holds the program's shared model state in static members: the two data folder paths, the loaded
 * settings, and a communication chain built on a HID interface. Init creates the folders and loads
 * settings, so Configuration stays null until Init has run. Activate builds the chain in the order
 * Connection, TransportHdlc, Tester, TesterControl, with each one wrapping the one before, and it
 * opens the connection before the transport is built. Deactivate disposes the chain in reverse
 * order and clears the properties, so Activate can be called again. Settings are kept as JSON in
 * the user data folder.
 */
using System;
using System.IO;

using Newtonsoft.Json;

using Talralor.DotNETLibrary;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;

using Talralor.Bluetooth.Connectivity.Testing;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;

using Applications.Shared.Model;
using Applications.Shared.Model.PowerMeter;

namespace PowerMeter.Model
{
    public static class Service
    {
        private const string ConfigurationFileName = "settings.json";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Private variables

        private static string _ApplicationDataFolderPath;
        private static string _UserDataFolderPath;

        #endregion

        #region Public properties

        /// <summary>
        /// These five properties are null until Activate runs and null again after Deactivate.
        /// </summary>
        public static InterfaceHid Interface { get; private set; }

        public static IConnection Connection { get; private set; }

        public static TransportHdlc Transport { get; private set; }

        public static Tester Tester { get; private set; }

        public static TesterControl TesterControl { get; private set; }
        
        /// <summary>
        /// Null until Init calls LoadConfiguration; after that it is never null, because a failed
        /// load falls back to a new instance.
        /// </summary>
        public static Configuration Configuration { get; private set; }

        public static string ApplicationDataFolderPath
        {
            get
            {
                // The path is computed once, on first read. A failure is stored as an empty string
                // and never retried, so later reads return "" without calling DirectoryHelper
                // again.
                if (_ApplicationDataFolderPath == null)
                {
                    try
                    {
                        _ApplicationDataFolderPath = DirectoryHelper.GetCommonAppDataFolderPath() + App.AppNameOrVendor + App.AppBackslash;
                    }
                    catch (Exception)
                    {
                        _ApplicationDataFolderPath = "";
                    }
                }

                return _ApplicationDataFolderPath;
            }
        }

        public static string UserDataFolderPath
        {
            get
            {
                if (_UserDataFolderPath == null)
                {
                    try
                    {
                        // Cached the same way as ApplicationDataFolderPath, but rooted at the
                        // common documents folder; settings.json is stored here.
                        _UserDataFolderPath = DirectoryHelper.GetCommonDocumentsFolderPath() + App.AppNameOrVendor + App.AppBackslash;
                    }
                    catch (Exception)
                    {
                        _UserDataFolderPath = "";
                    }
                }

                return _UserDataFolderPath;
            }
        }


        #endregion

        public static void Init()
        {
            // create directory for application data
            try
            {
                // Failures are ignored so startup can continue, including the exception for an
                // empty path. LoadConfiguration then uses defaults if the file cannot be read.
                Directory.CreateDirectory(ApplicationDataFolderPath);
            }
            catch (Exception)
            { }

            try
            {
                Directory.CreateDirectory(UserDataFolderPath);
            }
            catch (Exception)
            { }

            LoadConfiguration();
        }

        public static void Activate(InterfaceHid @interface)
        {
            Interface = @interface;

            Connection = new Connection(@interface);
            Connection.Open();

            Transport = new TransportHdlc(Connection);

            // Both logs are set to Debug on every activation, replacing any level set earlier.
            Transport.Protocol.Log.Level = LogLevel.Debug;
            Connection.Log.Level = LogLevel.Debug;

            Tester = new Tester(Transport);

            TesterControl = new TesterControl(Tester);
        }

        public static void Deactivate()
        {
            // Each layer is disposed before the layer it wraps, the reverse of the order in
            // Activate. The null checks make a call before Activate, or a second call, do nothing.
            if (TesterControl != null)
            {
                TesterControl.Dispose();
                TesterControl = null;
            }

            if (Tester != null)
            {
                Tester.Dispose();
                Tester = null;
            }

            if (Transport != null)
            {
                Transport.Dispose();
                Transport = null;
            }

            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }

            // Only cleared, not disposed; the caller passed it in to Activate.
            Interface = null;
        }

        private static void LoadConfiguration()
        {
            try
            {
                // A missing file, unreadable JSON, or a file that deserializes to null (for
                // example an empty file) all reach the catch and leave a default Configuration.
                using (StreamReader file = File.OpenText(System.IO.Path.Combine(UserDataFolderPath, ConfigurationFileName)))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Formatting = Formatting.None;
                    Configuration = (Configuration)serializer.Deserialize(file, typeof(Configuration)) ?? throw new InvalidDataException();
                }
            }
            catch (Exception)
            {
                Configuration = new Configuration();
            }
        }

        public static void SaveConfiguration()
        {
            // Unlike loading, errors here reach the caller, and File.CreateText overwrites any
            // existing file. If UserDataFolderPath is empty, Path.Combine gives just
            // settings.json, which is relative to the current directory.
            using (StreamWriter file = File.CreateText(System.IO.Path.Combine(UserDataFolderPath, ConfigurationFileName)))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Formatting.None;
                serializer.Serialize(file, Configuration);
            }
        }

        #region Ctor

        static Service()
        {
            _ApplicationDataFolderPath = null;
            _UserDataFolderPath = null;
        }

        #endregion
    }
}
