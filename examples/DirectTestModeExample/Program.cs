// Runs Direct Test Mode through DeviceFactory on the stand-ins: a receiver test on the HCI controller stand-in
// (whose simulated peripheral transmits test packets on channel 19) with its packet error rate, and a transmitter
// test with power and attenuation on the RF test fixture stand-in.
using System;
using System.Threading;
using HciController;
using Stubs.RfTest;
using Talralor.Bluetooth.DirectTestMode;

namespace DirectTestModeExample
{
    internal static class Program
    {
        private static void Main()
        {
            var controller = new VirtualController();
            controller.Peripheral.TestChannel = 19;
            using (var device = DeviceFactory.Create(Protocol.Hci, controller, Specification.Bluetooth50))
            {
                device.Reset();
                foreach (var phy in new[] { Phy.Phy1M, Phy.Phy2M })
                {
                    controller.Peripheral.TestPhy = (byte)phy;
                    device.ReceiverTest(19, 37, BitPattern.Prbs9, phy);
                    Thread.Sleep(500);
                    int received = device.TestEnd();
                    Console.WriteLine("HCI receiver test, channel 19, {0}: {1} packets in 500 ms, PER {2:0.00} %",
                        phy, received, PacketErrorRate.Calculate(500, 37, received, phy));
                }
                device.ReceiverTest(20, 37, BitPattern.Prbs9, Phy.Phy1M);
                Thread.Sleep(200);
                Console.WriteLine("HCI receiver test, channel 20: {0} packets", device.TestEnd());
            }

            var fixture = new RfTestFixture();
            using (var tester = DeviceFactory.Create(Protocol.ChCd, fixture.Connection, Specification.V2))
            {
                decimal measured = 0;
                tester.Reset();
                ((IDeviceTxPower)tester).SetTxPower(4);
                tester.TransmitterTest(19, 37, BitPattern.Prbs9, Phy.Phy1M);
                ((IDeviceAttenuation)tester).SetAttenuation(30.1m, ref measured);
                Console.WriteLine("Tester: transmitter test on channel 19 at 4 dBm, attenuation requested 30.1 dB, effective {0} dB", measured);
                Console.WriteLine("Tester: test end, {0} packets", tester.TestEnd());
            }
        }
    }
}
