using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.Bluetooth.Tests
{
    /// <summary>
    /// SMP crypto toolbox against the sample data of the Bluetooth Core Specification (Vol 3,
    /// Part H, 2.2.3/2.2.4 and Appendix D; AES-CMAC vectors of D.1 = RFC 4493). All values are
    /// written most significant octet first, as the specification prints them.
    /// </summary>
    public class CryptographicToolboxTests
    {
        static byte[] H(string hex) => BinaryString.GetBytes(hex);
        static string S(byte[] data) => BinaryString.ToString(data).ToLowerInvariant();

        const string U = "20b003d2f297be2c5e2c83a7e9f9a5b9eff49111acf4fddbcc0301480e359de6";
        const string V = "55188b3d32f6bb9a900afcfbeed4e72a59cb9ac2f19d7cfb6b4fdd49f47fc5fd";
        const string N1 = "d5cb8454d177733effffb2ec712baeab";
        const string N2 = "a6e8e7cc25a75f6e216583f7ff3dc4cf";
        const string A1 = "0056123737bfce";
        const string A2 = "00a713702dcfc1";
        const string MacKey = "2965f176a1084a02fd3f6a20ce636e20";

        [Theory]
        [InlineData("", "bb1d6929e95937287fa37d129b756746")]
        [InlineData("6bc1bee22e409f96e93d7e117393172a", "070a16b46b4d4144f79bdd9dd04a287c")]
        [InlineData("6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e5130c81c46a35ce411", "dfa66747de9ae63030ca32611497c827")]
        [InlineData("6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e5130c81c46a35ce411e5fbc1191a0a52eff69f2445df4f9b17ad2b417be66c3710", "51f0bebf7e3b9d92fc49741779363cfe")]
        public void AesCmac_MatchesSpecificationSamples(string message, string mac)
        {
            Assert.Equal(mac, S(CryptographicToolbox.AesCmac(H("2b7e151628aed2a6abf7158809cf4f3c"), H(message))));
        }

        [Fact]
        public void LegacyPairing_c1_s1_MatchSpecificationSamples()
        {
            // c1: k = 0, r, preq = 07071000000101, pres = 05000800000302 (the code adds the
            // opcode octets 01/02 itself), initiator random A1A2A3A4A5A6, responder public B1..B6.
            var initiator = new BluetoothAddress(BluetoothAddressType.Anonymous, H("a1a2a3a4a5a6"), Endianness.BigEndian);
            var responder = new BluetoothAddress(BluetoothAddressType.Public, H("b1b2b3b4b5b6"), Endianness.BigEndian);
            var c1 = CryptographicToolbox.Function_c1(H("070710000001"), initiator, H("050008000003"), responder,
                H("5783d52156ad6f0e6388274ec6702ee0"), new byte[16]);
            Assert.Equal("1e1e3fef878988ead2a74dc5bef13b86", S(c1));

            var s1 = CryptographicToolbox.Function_s1(new byte[16], H("000f0e0d0c0b0a091122334455667788"), H("010203040506070899aabbccddeeff00"));
            Assert.Equal("9a1fe1f0e8b0f49b5b4216ae796da062", S(s1));
        }

        [Fact]
        public void SecureConnections_f4_f5_f6_g2_MatchSpecificationSamples()
        {
            Assert.Equal("f2c916f107a9bd1cf1eda1bea974872d", S(CryptographicToolbox.Function_f4(H(U), H(V), H(N1), 0x00)));

            CryptographicToolbox.Function_f5(H("ec0234a357c8ad05341010a60a397d9b99796b13b4f866f1868d34f373bfa698"),
                H(N1), H(N2), H(A1), H(A2), out byte[] macKey, out byte[] ltk);
            Assert.Equal(MacKey, S(macKey));
            Assert.Equal("6986791169d7cd23980522b594750a38", S(ltk));

            var f6 = CryptographicToolbox.Function_f6(H(MacKey), H(N1), H(N2), H("12a3343bb453bb5408da42d20c2d0fc8"), H("010102"), H(A1), H(A2));
            Assert.Equal("e3c473989cd0e8c5d26c0b09da958f61", S(f6));

            Assert.Equal("2f9ed5ba", S(CryptographicToolbox.Function_g2(H(U), H(V), H(N1), H(N2))));
        }

        [Theory]
        // ah sample: IRK ec0234a3..., prand 708194 gives hash 0dfbaa.
        [InlineData("ec0234a357c8ad05341010a60a397d9b", "708194 0dfbaa", true)]
        [InlineData("ec0234a357c8ad05341010a60a397d9b", "708194 0dfbab", false)]
        [InlineData("00000000000000000000000000000000", "708194 0dfbaa", false)]
        public void AddressResolve_UsesAhOfTheSpecification(string irk, string address, bool resolves)
        {
            var rpa = new BluetoothAddress(BluetoothAddressType.RandomPrivateResolvable, H(address), Endianness.BigEndian);
            Assert.Equal(resolves, Utility.AddressResolve(rpa, new Irk(H(irk))));
        }

        [Fact]
        public void AddressResolve_OnlyTriesResolvableAddresses()
        {
            var staticAddress = new BluetoothAddress(BluetoothAddressType.RandomStatic, H("f081940dfbaa"), Endianness.BigEndian);
            Assert.False(Utility.AddressResolve(staticAddress, new Irk(H("ec0234a357c8ad05341010a60a397d9b"))));
        }

        [Fact]
        public void Toolbox_RejectsWrongInputLengths()
        {
            Assert.Throws<System.ArgumentException>(() => CryptographicToolbox.Function_e(new byte[15], new byte[16]));
            Assert.Throws<System.ArgumentException>(() => CryptographicToolbox.Function_f4(new byte[32], new byte[32], new byte[16 - 1], 0));
            Assert.Throws<System.ArgumentException>(() => CryptographicToolbox.Function_xor(new byte[2], new byte[3]));
        }
    }
}
