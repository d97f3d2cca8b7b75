using System;
using System.IO;
using System.Threading;
using Stubs;
using Xunit;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// Opening a central builds TransportHdlc, Softdevice and Adapter over the serial link. The
    /// Softdevice constructor asks the licence validator first, whose grace period comes from the
    /// hidden pool (-1), so opening ends there and the dongle never sees a softdevice frame.
    /// </summary>
    public class OpenCentralTests
    {
        [Theory]
        [InlineData("S132v7")]
        [InlineData("S140v7")]
        public void OpeningTheCentralEndsAtTheLicenceRefusalBeforeAnyFrame(string stack)
        {
            using var link = new SerialLink(stack);
            int sent = 0, received = 0;
            link.Host.DataTransmitted += (s, e) => Interlocked.Increment(ref sent);
            link.Device.DataReceived += (s, e) => Interlocked.Increment(ref received);
            string bondFolder = Path.Combine(Path.GetTempPath(), "nordic-open-" + Guid.NewGuid().ToString("N"));

            Exception refusal = Assert.ThrowsAny<Exception>(() =>
            {
                if (stack == "S132v7")
                    new Talralor.BleLibrary.Nordic.S132v7.Local.Central(link.Host, bondFolder);
                else
                    new Talralor.BleLibrary.Nordic.S140v7.Local.Central(link.Host, bondFolder);
            });

            Assert.Equal(typeof(Exception), refusal.GetType());
            Assert.Contains("Softdevice", refusal.StackTrace);
            Thread.Sleep(100);
            Assert.Equal(0, sent);
            Assert.Equal(0, received);
        }

        [Fact]
        public void TheS132v5CentralIsNotInThisSource()
        {
            var e = Assert.Throws<System.NotSupportedException>(() => Talralor.BleLibrary.Nordic.S132v5.CentralFactory.GetCentral("COM1", Path.GetTempPath()));
            Assert.Contains("S132v5", e.Message);
        }
    }
}
