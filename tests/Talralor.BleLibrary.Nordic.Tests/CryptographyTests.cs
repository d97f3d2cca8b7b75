using System;
using System.Linq;
using Talralor.Bluetooth.Connectivity.S132v7.Cryptography.Ecc;
using Xunit;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// The adapter's P-256 keys for LE Secure Connections, in the softdevice's little-endian order.
    /// </summary>
    public class CryptographyTests
    {
        static byte[] LittleEndian(string hex)
        {
            return Convert.FromHexString(hex).Reverse().ToArray();
        }

        [Fact]
        public void ThePublicKeyOfOneIsTheGenerator()
        {
            byte[] one = new byte[32];
            one[0] = 1;
            byte[] expected = LittleEndian("6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296")
                .Concat(LittleEndian("4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5")).ToArray();

            Assert.Equal(expected, new Ecc(new CurveSecP256R1()).ComputePublicKey(one));
        }

        [Fact]
        public void BothSidesDeriveTheSameDhKey()
        {
            var ecc = new Ecc(new CurveSecP256R1());
            byte[] a = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            byte[] b = Enumerable.Range(101, 32).Select(i => (byte)i).ToArray();

            byte[] dhA = ecc.ComputeSharedSecret(a, ecc.ComputePublicKey(b));
            byte[] dhB = ecc.ComputeSharedSecret(b, ecc.ComputePublicKey(a));

            Assert.Equal(32, dhA.Length);
            Assert.Equal(dhA, dhB);
        }
    }
}
