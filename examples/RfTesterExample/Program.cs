// Opens the RF test fixture stand-in through TransportHdlc and Tester, sets an attenuation and reads
// the RF power of a device under test that transmits on the DTM cable.
using System;
using Stubs.RfTest;
using Talralor.Bluetooth.Connectivity.Testing;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;

namespace RfTesterExample
{
    internal static class Program
    {
        private static void Main()
        {
            using (var fixture = new RfTestFixture())
            {
                fixture.Connection.Open();
                using (var transport = new TransportHdlc(fixture.Connection))
                using (var tester = new Tester(transport))
                {
                    Console.WriteLine("Application: " + transport.ApplicationInfo);
                    Console.WriteLine("Hardware:    " + transport.HardwareInfo);

                    tester.SetRfMode(RfMode.PowerMeterAttenuated);
                    Console.WriteLine("RF mode:     " + Utility.GetRfModeText(tester.GetRfMode()));

                    tester.SetDtmPower(4);
                    tester.DtmCommand(0x8000 | 19 << 8 | 37 << 2); // DUT: transmitter test on channel 19

                    tester.SetRfAttenuation(30100, out int effective);
                    Console.WriteLine("Attenuation: requested 30.100 dB, effective {0:0.000} dB", effective / 1000m);
                    Console.WriteLine("RF power:    {0} dBm", tester.ReadRfPower() / 2m);

                    tester.DtmCommand(0xC000); // DUT: test end
                }
            }
        }
    }
}
