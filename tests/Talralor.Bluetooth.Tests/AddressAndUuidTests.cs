using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.Bluetooth.Tests
{
    public class AddressAndUuidTests
    {
        static byte[] H(string hex) => BinaryString.GetBytes(hex);

        [Fact]
        public void Address_InBothByteOrdersAndAsText()
        {
            var fromHci = new BluetoothAddress(BluetoothAddressType.RandomStatic, H("aabbccddeef1"));
            var fromDisplay = new BluetoothAddress(BluetoothAddressType.RandomStatic, H("f1eeddccbbaa"), Endianness.BigEndian);

            Assert.Equal(fromHci, fromDisplay);
            Assert.Equal(H("aabbccddeef1"), fromDisplay.GetAddress(Endianness.LittleEndian));
            Assert.Equal(H("f1eeddccbbaa"), fromHci.GetAddress(Endianness.BigEndian));
            Assert.Equal("F1:EE:DD:CC:BB:AA (Random Static)", fromHci.ToString());
            Assert.Equal("AA:BB:CC:DD:EE:F1 (Random Static)", fromHci.ToString(Endianness.LittleEndian));
            Assert.NotEqual(fromHci, new BluetoothAddress(BluetoothAddressType.Public, H("aabbccddeef1")));
        }

        [Theory]
        // Top two bits of the most significant octet: 11 static, 01 resolvable, 00 non-resolvable.
        [InlineData("c00000000001", BluetoothAddressType.RandomStatic)]
        [InlineData("400000000001", BluetoothAddressType.RandomPrivateResolvable)]
        [InlineData("000000000001", BluetoothAddressType.RandomPrivateNonResolvable)]
        public void Address_TypeFollowsTheTopBits(string display, BluetoothAddressType type)
        {
            Assert.Equal(type, new BluetoothAddress(false, H(display), Endianness.BigEndian).Type);
            Assert.True(BluetoothAddress.IsValid(type, H(display), Endianness.BigEndian));
            Assert.Equal(BluetoothAddressType.Public, new BluetoothAddress(true, H(display), Endianness.BigEndian).Type);
        }

        [Theory]
        [InlineData(BluetoothAddressType.RandomStatic, "400000000001")]
        [InlineData(BluetoothAddressType.RandomPrivateResolvable, "c00000000001")]
        [InlineData(BluetoothAddressType.RandomPrivateNonResolvable, "800000000001")]
        public void Address_RejectsBytesThatDoNotFitItsType(BluetoothAddressType type, string display)
        {
            Assert.Throws<System.ArgumentException>(() => new BluetoothAddress(type, H(display), Endianness.BigEndian));
            Assert.False(BluetoothAddress.IsValid(type, H(display), Endianness.BigEndian));
        }

        [Fact]
        public void Uuid_InBothByteOrdersAndAsText()
        {
            var heartRate = new Uuid((ushort)0x180D);
            Assert.Equal(heartRate, new Uuid(new byte[] { 0x0D, 0x18 }, Endianness.LittleEndian));
            Assert.Equal(heartRate, new Uuid("0000180D-0000-1000-8000-00805F9B34FB"));
            Assert.True(heartRate.Equals("180d"));
            Assert.Equal(new byte[] { 0x0D, 0x18 }, heartRate.GetData(Endianness.LittleEndian));
            Assert.Equal("0000180d-0000-1000-8000-00805f9b34fb", Uuid.ConvertTo128BitBluetoothUuid(heartRate).ToString());
            Assert.Equal((ushort)0x180D, (ushort)heartRate);

            var ms = new Uuid("eaf34806-5495-44e3-8dc5-21afbb80d9b1");
            Assert.Equal(ms, new Uuid("b1d980bbaf21-c58d-e344-9554-0648f3ea"));
            Assert.Equal(ms, new Uuid(H("b1d980bbaf21c58de34495540648f3ea"), Endianness.LittleEndian));
            Assert.Equal("EAF34806-5495-44E3-8DC5-21AFBB80D9B1", ms.ToStringUpper());
        }

        [Theory]
        [InlineData("18")]
        [InlineData("eaf34806-5495-44e3-8dc5")]
        [InlineData("zzzz")]
        public void Uuid_RejectsUnsupportedText(string text)
        {
            Assert.Throws<System.ArgumentException>(() => new Uuid(text));
        }
    }
}
