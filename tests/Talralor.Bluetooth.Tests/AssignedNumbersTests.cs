using Talralor.Bluetooth.Core;
using Xunit;

namespace Talralor.Bluetooth.Tests
{
    public class AssignedNumbersTests
    {
        [Fact]
        public void Names_OfServicesCharacteristicsAndCompanies()
        {
            Assert.Equal("Battery Service", AssignedNumbers.GetServiceName(new Uuid("0000180f-0000-1000-8000-00805f9b34fb")));
            Assert.Equal("Nordic Basic DFU Service", AssignedNumbers.GetServiceName(new Uuid("00001530-1212-efde-1523-785feabcd123")));
            Assert.Equal("Battery Level", AssignedNumbers.GetCharacteristicName(new Uuid((ushort)0x2A19)));
            Assert.True(AssignedNumbers.TryGetCompanyIdentifier(0x004C, out string company));
            Assert.Equal("Apple", company);
        }

        [Fact]
        public void Names_UnknownIdentifiersAreNotFound()
        {
            Assert.False(AssignedNumbers.TryGetServiceName(new Uuid((ushort)0x18FF), out string service));
            Assert.Null(service);
            Assert.Null(AssignedNumbers.GetCharacteristicName(new Uuid((ushort)0x2BFF)));
            Assert.False(AssignedNumbers.TryGetCompanyIdentifier(0xFFFF, out _));
        }
    }
}
