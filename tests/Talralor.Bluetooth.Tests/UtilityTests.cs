using Talralor.Bluetooth.Core;
using Xunit;

namespace Talralor.Bluetooth.Tests
{
    public class UtilityTests
    {
        [Theory]
        // Counts round up, so the time is never shorter than asked for.
        [InlineData(7.5, Timeunit.OnePointTwentyFifthMillisecond, 6)]
        [InlineData(7.6, Timeunit.ConnectionEvents, 7)]
        [InlineData(100, Timeunit.s_0_625ms, 160)]
        [InlineData(4000, Timeunit.Ms10, 400)]
        public void TimeunitConversion_RoundsUpAndInverts(double ms, Timeunit unit, int count)
        {
            Assert.Equal(count, Utility.MsToTimeunit((decimal)ms, unit));
            Assert.Equal(count * (int)unit / 1000m, Utility.TimeunitToMs(count, unit));
        }
    }
}
