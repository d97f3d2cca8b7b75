using System;
using Stubs.RfTest;
using Talralor.Bluetooth.Connectivity.Testing;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;
using Xunit;

namespace Talralor.Bluetooth.Connectivity.Tests
{
    public class TesterTests
    {
        private static void WithTester(RfTestFixture fixture, Action<Tester, TransportHdlc> test)
        {
            using (fixture)
            {
                fixture.Connection.Open();
                using (var transport = new TransportHdlc(fixture.Connection))
                using (var tester = new Tester(transport))
                {
                    test(tester, transport);
                }
            }
        }

        [Fact]
        public void TesterDrivesModeAttenuationPowerAndDtm()
        {
            WithTester(new RfTestFixture(), (tester, transport) =>
            {
                Assert.True(tester.CheckCalibration());

                tester.SetRfMode(RfMode.PowerMeterAttenuated);
                Assert.Equal(RfMode.PowerMeterAttenuated, tester.GetRfMode());

                tester.GetRfAttenuationRange(RfMode.PowerMeterAttenuated, out int min, out int max);
                Assert.Equal((2000, 62000), (min, max));

                tester.SetRfAttenuation(30100, out int effective);
                Assert.Equal(30000, effective);
                tester.GetRfAttenuation(out int requested, out effective);
                Assert.Equal((30100, 30000), (requested, effective));

                tester.SetDtmPower(4);
                Assert.Equal(0x0000, tester.DtmCommand(0x8000 | 19 << 8 | 37 << 2)); // transmitter test, channel 19
                Assert.Equal(-52, tester.ReadRfPower()); // 4 dBm - 30 dB, in half dBm
                Assert.Equal(0x8000, tester.DtmCommand(0xC000)); // test end: packet report
            });
        }

        // Range needs application 9.10 or later; calibration is asked from 7.13 on.
        [Theory]
        [InlineData(9, 9, false, true)]
        [InlineData(9, 10, true, true)]
        [InlineData(7, 12, false, false)]
        [InlineData(7, 13, false, true)]
        public void FirmwareVersionGatesRangeAndCalibration(byte major, byte minor, bool hasRange, bool calibrated)
        {
            WithTester(new RfTestFixture(major, minor), (tester, transport) =>
            {
                if (hasRange)
                    tester.GetRfAttenuationRange(RfMode.BleDirect, out _, out _);
                else
                    Assert.Throws<NotSupportedException>(() => tester.GetRfAttenuationRange(RfMode.BleDirect, out _, out _));
                Assert.Equal(calibrated, tester.CheckCalibration());
            });
        }

        [Fact]
        public void UncalibratedFixtureGetsTheUncalibratedCommandAndNoEffectiveAttenuation()
        {
            WithTester(new RfTestFixture(calibrated: false), (tester, transport) =>
            {
                tester.SetRfMode(RfMode.VariableAttenuator);
                tester.SetRfAttenuation(12345, out int effective);
                Assert.Equal(0, effective);
                tester.GetRfAttenuation(out int requested, out effective);
                Assert.Equal((12345, 0), (requested, effective));
            });
        }

        [Fact]
        public void FailedResultsAndDtmErrorsThrow()
        {
            WithTester(new RfTestFixture(), (tester, transport) =>
            {
                Assert.Contains("failed with result 1", Assert.Throws<Exception>(() => tester.SetRfMode((RfMode)9)).Message);
                Assert.Contains("failed with result 2", Assert.Throws<Exception>(() => tester.ReadRfPower()).Message); // no power meter in BleDirect
                Assert.Contains("response 0x0001", Assert.Throws<Exception>(() => tester.SetDtmPower(9)).Message);
            });
        }

        [Fact]
        public void NoAnswerTimesOut()
        {
            WithTester(new RfTestFixture(), (tester, transport) =>
            {
                transport.EnterBootloader();
                tester.ResponseTimeout = 200;
                Assert.Throws<TimeoutException>(() => tester.Default());
            });
        }
    }
}
