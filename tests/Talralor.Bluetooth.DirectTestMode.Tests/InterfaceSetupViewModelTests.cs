using System.Collections.Generic;
using App.Interfaces;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Xunit;

namespace Talralor.Bluetooth.DirectTestMode.Tests
{
    /// <summary>
    /// The interface setup dialog's view model of the DirectTestMode (029) application.
    /// </summary>
    public class InterfaceSetupViewModelTests
    {
        [Fact]
        public void Opening_SelectsTheSavedPortWhenItIsNotTheFirst()
        {
            Service.Interfaces = new List<IInterface> { new InterfaceComport("COM1"), new InterfaceComport("COM2") };
            Service.Configuration = new global::DirectTestMode.Model.Configuration { InterfaceIdentifier = "COM2" };

            var viewModel = new InterfaceSetupViewModel();

            Assert.Equal("COM2", viewModel.Interface.Interface.Identifier);
            Assert.Equal("COM2", Service.Configuration.InterfaceIdentifier);
        }

        [Fact]
        public void Opening_ShowsASavedThreeWire40SettingAsThe40Entry()
        {
            Service.Interfaces = new List<IInterface> { new InterfaceComport("COM1") };
            Service.Configuration = new global::DirectTestMode.Model.Configuration { InterfaceIdentifier = "COM1" };
            Service.Configuration.InterfaceSettings.Protocol = Protocol.ThreeWire;
            Service.Configuration.InterfaceSettings.Specification = Specification.Bluetooth40;

            var viewModel = new InterfaceSetupViewModel();

            Assert.Equal("Three-Wire (Bluetooth 4.00)", viewModel.Type.Name);
        }
    }
}
