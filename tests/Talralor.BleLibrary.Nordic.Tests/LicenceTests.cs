using System;
using System.IO;
using Stubs;
using Xunit;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// What the refusing v7 validator does below the Softdevice: its event dispatch drops every
    /// handler, and the front end's licence checks refuse.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void EventHandlersAreNotRunWhileTheValidatorRefuses()
        {
            bool called = false;
            EventHandler<EventArgs> handler = (s, e) => called = true;

            Talralor.Bluetooth.Connectivity.S132v7.EventInvokeHelper.InvokeHandler(handler, this, EventArgs.Empty, 0);

            Assert.False(called);
        }

        [Fact]
        public void TheFrontEndsLicenceChecksRefuse()
        {
            Assert.ThrowsAny<Exception>(() => Talralor.BleLibrary.Nordic.S132v7.LicenseProvider.GetValidator().EnsureUnlocked());
            Assert.ThrowsAny<Exception>(() => Talralor.BleLibrary.Nordic.S132v7.UsageValidator.GetInstance().EnsureUnlocked());
        }

        [Fact]
        public void AnEmptyActivationCodeLeavesTheValidatorLockedAndTheSoftdeviceRefused()
        {
            var validator = Talralor.Bluetooth.Connectivity.S132v7.KeyValidatorProvider.GetValidator();

            validator.ActivateWithCode("");

            Assert.False(validator.CheckValidity());
            using var link = new SerialLink("S132v7");
            Exception refusal = Assert.ThrowsAny<Exception>(() => new Talralor.BleLibrary.Nordic.S132v7.Local.Central(link.Host, Path.GetTempPath()));
            Assert.Contains("Softdevice", refusal.StackTrace);
        }
    }
}
