using System.Collections.Generic;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.Bluetooth.Tests
{
    public class AdvertisingDataTests
    {
        static byte[] H(string hex) => BinaryString.GetBytes(hex);

        [Fact]
        public void AdvertisingData_BuildsToWireFormatAndParsesBack()
        {
            var uuid128 = new Uuid("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
            var list = new AdvertiseInfoList
            {
                new AdvertiseInfoFlags(AdvertiseInfoType.Flags, 0x06),
                new AdvertiseInfoUuid16List(AdvertiseInfoType.Uuid16CompleteList, new List<Uuid> { new Uuid((ushort)0x180D), new Uuid((ushort)0x180F) }),
                new AdvertiseInfoUuid128List(AdvertiseInfoType.Uuid128PartialList, new List<Uuid> { uuid128 }),
                new AdvertiseInfoUtf8(AdvertiseInfoType.LongLocalName, "Talralor"),
                new AdvertiseInfoManufacturerSpecificData(AdvertiseInfoType.ManufacturerSpecificData, 0x004C, new byte[] { 0x02, 0x15 }),
            };

            byte[] raw = list.ToByteArray();
            // [length][type][data], multi-octet fields least significant octet first.
            Assert.Equal(H("020106" + "0503 0d18 0f18" + "1106 9ecadc240ee5a9e093f3a3b5010040 6e" + "0909 54616c72616c6f72" + "05ff 4c00 0215"), raw);

            var parsed = new AdvertiseInfoList(raw);
            Assert.Equal(list, parsed);
            Assert.Equal(0x06, parsed.Find<AdvertiseInfoFlags>(AdvertiseInfoType.Flags).Flags);
            Assert.Equal("Talralor", parsed.GetName());
            Assert.True(parsed.CheckName("Talralor"));
            Assert.True(parsed.CheckService(new Uuid((ushort)0x180F)));
            Assert.True(parsed.CheckService(uuid128));
            Assert.False(parsed.CheckService(new Uuid((ushort)0x1810)));
            var msd = parsed.Find<AdvertiseInfoManufacturerSpecificData>(AdvertiseInfoType.ManufacturerSpecificData);
            Assert.Equal(0x004C, msd.CompanyIdentifier);
            Assert.Equal(new byte[] { 0x02, 0x15 }, msd.CompanyData);
            Assert.Equal("Apple", AssignedNumbers.GetCompanyIdentifier(msd.CompanyIdentifier));
        }

        [Theory]
        // A zero length ends the data (padding after it is ignored).
        [InlineData("020106 00 0000", 1)]
        // Type 0 is invalid: decoding stops, earlier entries stay.
        [InlineData("020106 0300aaaa 0909", 1)]
        // The last entry claims more bytes than remain: it is dropped.
        [InlineData("020106 0509 5461", 1)]
        // An entry that fails to decode (flags of two bytes) ends decoding; earlier entries stay.
        [InlineData("0509 54616c72 03010606 020a04", 1)]
        // Types without their own class are kept as plain entries.
        [InlineData("020a04 03190000", 2)]
        public void Parser_StopsAtEndMarkerInvalidTypeAndTruncation(string hex, int count)
        {
            Assert.Equal(count, new AdvertiseInfoList(H(hex)).Count);
        }

        [Fact]
        public void UuidLists_RejectUuidsOfTheWrongSize()
        {
            Assert.ThrowsAny<System.Exception>(() => new AdvertiseInfoUuid16List(AdvertiseInfoType.Uuid16CompleteList, new List<Uuid> { new Uuid(0x12345678u) }));
            Assert.ThrowsAny<System.Exception>(() => new AdvertiseInfoUuid32List(AdvertiseInfoType.Uuid32CompleteList, new List<Uuid> { new Uuid((ushort)0x180D) }));
            Assert.Throws<System.ArgumentException>(() => new AdvertiseInfoFlags(AdvertiseInfoType.Flags, new byte[] { 1, 2 }));
        }
    }
}
