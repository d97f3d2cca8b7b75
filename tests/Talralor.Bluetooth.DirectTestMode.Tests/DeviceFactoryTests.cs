using System;
using System.IO.Ports;
using System.Threading;
using HciController;
using Stubs.RfTest;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Xunit;

namespace Talralor.Bluetooth.DirectTestMode.Tests
{
    /// <summary>
    /// The devices DeviceFactory builds, each over its stand-in through the transport the factory gives it.
    /// </summary>
    public class DeviceFactoryTests
    {
        [Fact]
        public void HciDevice_OverTheController_RunsReceiverAndTransmitterTests()
        {
            var controller = new VirtualController();
            controller.Peripheral.TestChannel = 19;
            using var device = DeviceFactory.Create(Protocol.Hci, controller, Specification.Bluetooth40);

            device.Reset();
            device.ReceiverTest(19, 37, BitPattern.Prbs9, Phy.Phy1M);
            Thread.Sleep(200);
            var received = device.TestEnd();
            device.TransmitterTest(19, 37, BitPattern.Prbs9, Phy.Phy1M);
            var afterTransmit = device.TestEnd();

            // a 37-byte LE 1M test packet every 625 us
            Assert.InRange(received, 250, 2000);
            Assert.Equal(0, afterTransmit);
        }

        /// <summary>
        /// Other PHYs go through the enhanced commands; the receiver takes either coded PHY as "coded".
        /// </summary>
        [Theory]
        [InlineData(Phy.Phy2M, 2)]
        [InlineData(Phy.CodedS8, 3)]
        [InlineData(Phy.CodedS2, 4)]
        public void HciDevice_ReceivesOnThePhyOfTheTransmitter(Phy phy, byte transmitterPhy)
        {
            var controller = new VirtualController();
            controller.Peripheral.TestChannel = 7;
            controller.Peripheral.TestPhy = transmitterPhy;
            using var device = DeviceFactory.Create(Protocol.HCI_DTM, controller, Specification.Bluetooth50);

            device.Reset();
            device.ReceiverTest(7, 37, BitPattern.Prbs9, phy);
            Thread.Sleep(200);

            Assert.True(device.TestEnd() > 0);
        }

        [Fact]
        public void TesterDevice_OverTheRfFixture_TransmitsSetsPowerAndAttenuation()
        {
            var fixture = new RfTestFixture();
            using var device = DeviceFactory.Create(Protocol.Three, fixture.Connection, Specification.V2);
            decimal measured = 0;

            device.Reset();
            ((IDeviceTxPower)device).SetTxPower(4);
            device.TransmitterTest(19, 37, BitPattern.Prbs9, Phy.Phy1M);
            ((IDeviceAttenuation)device).SetAttenuation(30.1m, ref measured);

            // 2 dB insertion loss, then steps of 0.25 dB
            Assert.Equal(30.0m, measured);
            Assert.Equal(0, device.TestEnd());
            // the device on the DTM cable refuses a power it does not have
            Assert.ThrowsAny<Exception>(() => ((IDeviceTxPower)device).SetTxPower(1));
        }

        [Fact]
        public void TwoWireDevice_OverALink_SendsTheCommandWordsAndCountsPackets()
        {
            var link = new TwoWireLink { TransmitterChannel = 5 };
            using var device = DeviceFactory.Create(Protocol.TFP, link, Specification.Specification21);

            device.Reset();
            device.ReceiverTest(5, 37, BitPattern.Prbs9, Phy.Phy2M);
            Thread.Sleep(100);
            var received = device.TestEnd();

            // reset, length upper bits 0, PHY 2M, standard modulation index, receiver test on channel 5 with length 37, test end
            Assert.Equal(new ushort[] { 0x0000, 0x0100, 0x0208, 0x0300, 0x4594, 0xC000 }, link.Commands);
            Assert.InRange(received, 100, 1000);
            // a status event with the error bit set
            Assert.Throws<InvalidOperationException>(() => device.TransmitterTest(40, 37, BitPattern.Prbs9, Phy.Phy1M));
        }

        [Fact]
        public void TwoWireDevice_AfterA2M251ByteTest_RunsA1M37ByteTestWithItsOwnSetup()
        {
            var link = new TwoWireLink();
            using var device = DeviceFactory.Create(Protocol.TFP, link, Specification.Bluetooth50);

            device.Reset();
            device.TransmitterTest(5, 251, BitPattern.Prbs9, Phy.Phy2M);
            device.TestEnd();
            link.Commands.Clear();
            device.TransmitterTest(5, 37, BitPattern.Prbs9, Phy.Phy1M);

            // length upper bits 0, PHY 1M, standard modulation index, transmitter test on channel 5 with length 37
            Assert.Equal(new ushort[] { 0x0100, 0x0204, 0x0300, 0x8594 }, link.Commands);
        }

        [Fact]
        public void TwoWireDevice_ReceiverTestWithAlternating01_CountsPackets()
        {
            var link = new TwoWireLink { TransmitterChannel = 5 };
            using var device = DeviceFactory.Create(Protocol.TFP, link, Specification.Bluetooth50);

            device.Reset();
            device.ReceiverTest(5, 37, BitPattern.Alternating01, Phy.Phy1M);
            Thread.Sleep(100);

            Assert.InRange(device.TestEnd(), 100, 1000);
        }

        [Fact]
        public void Create_OnAnAbsentPort_FailsWithTheDriversOwnError()
        {
            var port = new InterfaceComport("COM99");
            var driverError = Record.Exception(() => new ConnectionNative(port, 115200, 8, StopBits.One, Parity.None).Open());

            var error = Record.Exception(() => DeviceFactory.Create(Protocol.Hci, port, 115200, Handshake.None, Parity.None, Specification.Bluetooth40));

            Assert.NotNull(driverError);
            Assert.IsType(driverError.GetType(), error);
            Assert.Equal(driverError.Message, error.Message);
        }
    }
}
