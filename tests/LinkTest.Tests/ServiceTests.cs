using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using DirectTestMode.ViewModel;
using LinkTest.Model;
using LinkTest.ViewModel;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.Bluetooth.Hci.Usb;
using Xunit;

// Service is process-wide state and its settings file lies in the current folder here (the shell
// folders it asks for are Windows-only, so its folder paths fall back to ""): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LinkTest.Tests
{
    /// <summary>
    /// LinkTest's model: Service's start, settings, interface list and activation of each stack.
    /// </summary>
    public sealed class ServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "linktest_" + Guid.NewGuid().ToString("N"));
        private readonly string previousFolder = Environment.CurrentDirectory;

        public ServiceTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Service.Deactivate();
            Environment.CurrentDirectory = previousFolder;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// What Init does after the keys are accepted; Init itself ends at the refusal.
        /// </summary>
        private static void LoadConfiguration()
        {
            typeof(Service).GetMethod("LoadConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void InitEndsAtTheFirstStacksLicenceRefusal()
        {
            // BlueGiga's KeyManager is the first one Init asks; it refuses the placeholder key.
            var e = Assert.Throws<KeyExpiredException>(Service.Init);

            Assert.Contains("licence", e.Message);
            Assert.NotNull(Service.Log);
        }

        [Fact]
        public void ConnectionSettingsAreSavedAndLoadedAgain()
        {
            LoadConfiguration();
            Service.Configuration.InterfaceIdentifier = new InterfaceComport("COM7").Identifier;
            InterfaceSettings settings = Service.Configuration.InterfaceSettings;
            settings.DongleType = new DongleTypeItem("Hci", DongleType.Hci).DongleType;
            settings.Baudrate = new BaudrateItem(1000000).Baudrate;
            settings.Parity = new CommunicationParityItem(Parity.Even).Parity;
            settings.Handshake = new CommunicationHandshakeItem(Handshake.RequestToSend).Handshake;

            Service.SaveConfiguration();
            LoadConfiguration();

            Assert.True(File.Exists(Path.Combine(folder, "settings.json")));
            Assert.Equal("COM7", Service.Configuration.InterfaceIdentifier);
            InterfaceSettings loaded = Service.Configuration.InterfaceSettings;
            Assert.NotSame(settings, loaded);
            Assert.Equal(DongleType.Hci, loaded.DongleType);
            Assert.Equal(1000000, loaded.Baudrate);
            Assert.Equal(Parity.Even, loaded.Parity);
            Assert.Equal(Handshake.RequestToSend, loaded.Handshake);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{ not json")]
        [InlineData("")]
        public void MissingOrUnreadableSettingsGiveDefaultsOnACommPort(string content)
        {
            if (content != null) File.WriteAllText(Path.Combine(folder, "settings.json"), content);

            LoadConfiguration();

            Assert.Equal(new InterfaceComport("COM", null).Identifier, Service.Configuration.InterfaceIdentifier);
            Assert.Empty(Service.Configuration.InterfaceSettingsTable);
        }

        [Fact]
        public void EachInterfaceKeepsItsOwnSettings()
        {
            var configuration = new Configuration();

            configuration.GetInterfaceSettings("COM3").Baudrate = 115200;

            Assert.Equal(115200, configuration.GetInterfaceSettings("COM3").Baudrate);
            Assert.Equal(0, configuration.GetInterfaceSettings("COM4").Baudrate);
            Assert.Equal(2, configuration.InterfaceSettingsTable.Count);
        }

        [Fact]
        public void InterfaceListHasHidThenUsbThenComInterfaces()
        {
            var list = Service.GetInterfaceList();

            Assert.NotNull(list);
            Assert.All(list, i => Assert.True(i is InterfaceHid || i is InterfaceUsb || i is InterfaceComport));
        }

        // Each stack opens the port itself: four through 025's ConnectionNative (Windows CreateFile,
        // which does not load here), BriraVo through SerialPort (no such device), and the S132v5
        // factory refuses, as the S132v5 stack is not in this source.
        [Theory]
        [InlineData(DongleType.BlueGiga, "BlueGiga", typeof(DllNotFoundException))]
        [InlineData(DongleType.NordicS132v5, "Nordic.S132v5", typeof(System.NotSupportedException))]
        [InlineData(DongleType.NordicS132v7, "Nordic.S132v7", typeof(DllNotFoundException))]
        [InlineData(DongleType.NordicS140v7, "Nordic.S140v7", typeof(DllNotFoundException))]
        [InlineData(DongleType.Hci, "Hci", typeof(DllNotFoundException))]
        [InlineData(DongleType.BriraVo, "BriraVo", typeof(UnauthorizedAccessException))]
        public void ActivateOnAnAbsentComPortFailsWithTheStacksError(DongleType type, string stack, Type expected)
        {
            LoadConfiguration();
            var port = new InterfaceComport("/dev/ttyLINKTEST0");

            var e = Record.Exception(() => Service.Activate(type, port, Service.Configuration.InterfaceSettings));

            Assert.IsType(expected, e);
            Assert.Contains("Talralor.BleLibrary." + stack + ".CentralFactory.GetCentral", e.StackTrace);
            Assert.Null(Service.Central);
            Assert.Null(Service.PeripheralManager);
        }

        [Theory]
        [InlineData(DongleType.BlueGiga)]
        [InlineData(DongleType.NordicS132v5)]
        [InlineData(DongleType.NordicS132v7)]
        [InlineData(DongleType.NordicS140v7)]
        [InlineData(DongleType.Hci)]
        [InlineData(DongleType.BriraVo)]
        public void ActivateRefusesAnInterfaceItsStackDoesNotTake(DongleType type)
        {
            var e = Assert.Throws<Exception>(() => Service.Activate(type, new OtherInterface(), new InterfaceSettings()));

            Assert.Equal("Currently only comport interface is supported.", e.Message);
        }

        private sealed class OtherInterface : IInterface
        {
            public string Identifier => "other";

            public string Description => null;
        }
    }
}
