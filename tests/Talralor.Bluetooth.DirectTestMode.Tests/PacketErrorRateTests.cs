using Xunit;

namespace Talralor.Bluetooth.DirectTestMode.Tests
{
    public class PacketErrorRateTests
    {
        /// <summary>
        /// Hand-worked: packet interval ceil((L + 249) / 625) * 625 us with L the air time:
        /// 1M 37 bytes 376 us -> 625 us; 1M 251 bytes 2088 us -> 2500 us; 2M 37 bytes 192 us -> 625 us;
        /// coded S=8 37 bytes 376 + 339 * 8 = 3088 us -> 3750 us; coded S=2 376 + 339 * 2 = 1054 us -> 1875 us.
        /// </summary>
        [Theory]
        [InlineData(Phy.Phy1M, 37, 1000, 1200, 25.0)]   // 1600 expected
        [InlineData(Phy.Phy1M, 251, 1000, 200, 50.0)]   // 400 expected
        [InlineData(Phy.Phy2M, 37, 1000, 1600, 0.0)]    // 1600 expected
        [InlineData(Phy.CodedS8, 37, 3000, 600, 25.0)]  // 800 expected
        [InlineData(Phy.CodedS2, 37, 1875, 900, 10.0)]  // 1000 expected
        [InlineData(Phy.Phy1M, 37, 1000, 1700, 0.0)]    // more than expected is no error
        [InlineData(Phy.Phy1M, 37, 1000, 0, 100.0)]
        public void Calculate_GivesThePercentOfPacketsLost(Phy phy, int length, int duration, int received, double per)
        {
            Assert.Equal(per, PacketErrorRate.Calculate(duration, length, received, phy), 6);
        }
    }
}
