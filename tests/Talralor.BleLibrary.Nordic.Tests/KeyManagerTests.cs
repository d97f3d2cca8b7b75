using System;
using Xunit;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// LinkTest unlocks every stack with its placeholder key; each Nordic line refuses it, and the
    /// v7 validator stays locked (its grace period from the hidden pool is 0).
    /// </summary>
    public class KeyManagerTests
    {
        const string LinkTestKey = "YOUR_LICENSE_KEY";

        [Fact]
        public void TheV7LinesRefuseLinkTestsKey()
        {
            Assert.Throws<Talralor.Bluetooth.Connectivity.S132v7.KeyInvalidException>(() => Talralor.BleLibrary.Nordic.S132v7.KeyManager.Unlock(LinkTestKey));
            Assert.Throws<Talralor.Bluetooth.Connectivity.S132v7.KeyInvalidException>(() => Talralor.BleLibrary.Nordic.S140v7.KeyManager.Unlock(LinkTestKey));

            var validator = Talralor.Bluetooth.Connectivity.S132v7.KeyValidatorProvider.GetValidator();
            Assert.False(validator.CheckValidity());
            Assert.ThrowsAny<Exception>(() => validator.EnsureUnlocked());
        }

        [Fact]
        public void TheS132v5LineRefusesLinkTestsKey()
        {
            Assert.Throws<Talralor.Bluetooth.Connectivity.S132v5.KeyInvalidException>(() => Talralor.BleLibrary.Nordic.S132v5.KeyManager.Unlock(LinkTestKey));
            Assert.False(Talralor.Bluetooth.Connectivity.S132v5.LicenseValidator.GetInstance().KeyVerification.KeyHandlingInitialized);
        }

        [Theory]
        [InlineData(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10 })]
        [InlineData(new byte[] { 0x00 })]
        public void ABinaryKeyThatDoesNotDecryptIsInvalid(byte[] key)
        {
            Assert.Throws<Talralor.Bluetooth.Connectivity.S132v7.KeyInvalidException>(() => Talralor.BleLibrary.Nordic.S132v7.KeyManager.Unlock(key));
            Assert.False(Talralor.Bluetooth.Connectivity.S132v7.KeyValidatorProvider.GetValidator().CheckValidity());
        }
    }
}
