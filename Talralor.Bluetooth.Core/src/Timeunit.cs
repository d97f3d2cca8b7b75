namespace Talralor.Bluetooth.Core
{
	/// <summary>
	/// Unit of an HCI time count; each value is the unit's length in microseconds, which
	/// Utility.MsToTimeunit and TimeunitToMs divide and multiply by. 0.625 ms is the advertising and
	/// scan unit, 1.25 ms the connection interval unit, 10 ms the supervision timeout unit. The
	/// several names of one unit are the spellings callers use; they share one value.
	/// </summary>
	public enum Timeunit
	{
		OnePointSixteenthMillisecond = 625,
		s_0_625ms = OnePointSixteenthMillisecond,

		OnePointTwentyFifthMillisecond = 1250,
		Ms1250 = OnePointTwentyFifthMillisecond,
		OneMs25 = OnePointTwentyFifthMillisecond,
		OneTo1250us = OnePointTwentyFifthMillisecond,
		Unit1250Us = OnePointTwentyFifthMillisecond,
		ConnectionEvents = OnePointTwentyFifthMillisecond,

		TenMilliseconds = 10000,
		Ms10 = TenMilliseconds,
		TenMs = TenMilliseconds,
		TenTo10000us = TenMilliseconds,
		Unit10Ms = TenMilliseconds,
		PollInterval = TenMilliseconds
	}
}
