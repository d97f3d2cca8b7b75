namespace Attenuator.Model {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using Talralor.Bluetooth.Connectivity.Testing;
	using Talralor.Bluetooth.Connectivity.Transport.Hdlc;
	using Talralor.DotNETLibrary.Communication.Serial.Driver;
	using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
	using Talralor.DotNETLibrary.Log;
	using Applications.Shared.Model;
	using Applications.Shared.Model.Attenuator;
	using Newtonsoft.Json;

	/// <summary>
	/// Provides application services.
	/// </summary>
	public static class Service {
		private const String SettingsFileName = "settings.json";
		/// <summary>
		/// These stay null until Activate and return to null in Deactivate, so only one device is
		/// active at a time.
		/// </summary>
		private static InterfaceHid hidInterface;
		private static IConnection connection;
		private static TransportHdlc transport;
		private static Tester tester;
		private static TesterControl testerControl;
		private static Configuration configuration;

		/// <summary>
		/// Gets the interface in use or null if not activated.
		/// </summary>
		public static InterfaceHid Interface {
			get {
				return hidInterface;
			}
			private set {
				hidInterface = value;
			}
		}

		/// <summary>
		/// Gets the connection in use or null if not activated.
		/// </summary>
		public static IConnection Connection {
			get {
				return connection;
			}
			private set {
				connection = value;
			}
		}

		/// <summary>
		/// Gets the Transport in use or null if not activated.
		/// </summary>
		public static TransportHdlc Transport {
			get {
				return transport;
			}
			private set {
				transport = value;
			}
		}

		/// <summary>
		/// Gets the tester in use or null if not activated.
		/// </summary>
		public static Tester Tester {
			get {
				return tester;
			}
			private set {
				tester = value;
			}
		}

		/// <summary>
		/// Gets the tester control in use or null if not activated.
		/// </summary>
		public static TesterControl TesterControl {
			get {
				return testerControl;
			}
			private set {
				testerControl = value;
			}
		}

		/// <summary>
		/// Gets the active configuration.
		/// </summary>
		public static Configuration Configuration {
			get {
				return configuration;
			}
			private set {
				configuration = value;
			}
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static String applicationDataFolderPath;

		/// <summary>
		/// Gets the application data folder path.
		/// </summary>
		public static String ApplicationDataFolderPath {
			get {

				// check if the application data folder path has not been determined so far
				if (!(applicationDataFolderPath is not null)) {
					// Computed once. A failure caches an empty path, so it is never retried and
					// later file access fails instead. On success this is the common application
					// data folder plus \Example Devices\Attenuator.
					try {
						applicationDataFolderPath = DirectoryHelper.GetCommonAppDataFolderPath() + '\\' + "Example Devices\\Attenuator";
					} catch (Exception) {
						applicationDataFolderPath = "";
					}
				}
				return applicationDataFolderPath;
			}
		}

		private static String userDataFolderPath;
		/// <summary>
		/// Gets the user data folder path.
		/// </summary>
		public static String UserDataFolderPath {
			get {

				// check if the user data folder path has not been determined so far
				if (!(userDataFolderPath is not null)) {
					// Cached like the application data path. On success this is the common
					// documents folder plus \Attenuator.
					try {
						userDataFolderPath = DirectoryHelper.GetCommonDocumentsFolderPath()
							+ '\\' + "Attenuator";
					} catch (Exception) {
						userDataFolderPath = "";
					}
				}
				return userDataFolderPath;
			}
		}

		/// <summary>
		/// Initializes the application services.
		/// </summary>
		public static void Init() {

			// create the application data folder
			try {
				// Failures are ignored here, so a missing folder shows up only when a file in it
				// is used.
				_ = Directory.CreateDirectory(ApplicationDataFolderPath);
			} catch (Exception) {
			}

			// create the user data folder
			try {
				_ = Directory.CreateDirectory(UserDataFolderPath);
			} catch (Exception) {
			}

			// load the configuration
			LoadConfiguration();
		}

		/// <summary>
		/// Activates the application services.
		/// </summary>
		public static void Activate(InterfaceHid @interface) {

			// set the interface
			Interface = @interface;

			// create the connection
			Connection = new Connection(@interface);
			// Debug level is set before Open so the opening is logged. Each following layer takes
			// the one created before it, so the order is fixed.
			Connection.Log.Level = LogLevel.Debug;

			// open the connection
			Connection.Open();

			// create the Transport
			Transport = new TransportHdlc(Connection, null);

			// create the tester
			Tester = new Tester(Transport, true);

			// create the tester control
			TesterControl = new TesterControl(Tester);

			// enable logging
			Transport.Protocol.Log.Level = LogLevel.Debug;
		}

		/// <summary>
		/// Deactivates the application services.
		/// </summary>
		public static void Deactivate() {
			// Disposes in reverse order of creation. Each step checks for null, so calling this
			// before Activate or twice does nothing extra.
			do {

				// dispose the tester control
				if (TesterControl is not null) {
					TesterControl.Dispose();
					TesterControl = null;
				}
			} while (false);
			do {

				// dispose the tester
				if (Tester is not null) {
					Tester.Dispose();
					Tester = null;
				}

				// dispose the transport
				if (Transport is not null) {
					Transport.Dispose();
					Transport = null;
				}
			} while (false);
			do {

				// dispose the connection
				if (Connection is not null) {
					Connection.Dispose();
					Connection = null;
				}
			} while (false);
			// The interface is only dropped, not disposed. It stays owned by the caller of
			// Activate.
			do {

				// reset the interface
				Interface = null;
			} while (false);
		}

		/// <summary>
		/// Any failure, such as a missing file or invalid JSON, falls back to a default
		/// configuration.
		/// </summary>
		private static void LoadConfiguration() {
			try {
				using StreamReader reader = File.OpenText(Path.Combine(UserDataFolderPath, "settings.json"));
				JsonSerializer serializer = new JsonSerializer {
					Formatting = Newtonsoft.Json.Formatting.Indented
				};
				Configuration = (Configuration)serializer.Deserialize(reader, typeof(Configuration)) ?? throw new InvalidDataException();
			} catch (Exception) {
				Configuration = new Configuration();
			}
		}

		/// <summary>
		/// Saves the configuration.
		/// </summary>
		public static void SaveConfiguration() {
			using StreamWriter writer = File.CreateText(Path.Combine(UserDataFolderPath, "settings.json"));
			// File.CreateText replaces any existing file. Unlike loading, errors here reach the
			// caller.
			JsonSerializer serializer = new JsonSerializer {
				Formatting = Newtonsoft.Json.Formatting.Indented
			};
			serializer.Serialize(writer, Configuration);
		}
	}
}
