/*
 * Maps controller and link manager version numbers to named releases. Members after V1_0b count up
 * by one, so V5_3 is 12, and Unknown is fixed at 255.
 */
namespace Talralor.Bluetooth.Core.Hci
{
	public enum HciVersion
	{
		V1_0b = 0,
		V1_1,
		V1_2,
		V2_0,
		V2_1,
		V3_0,
		V4_0,
		V4_1,
		V4_2,
		V5_0,
		V5_1,
		V5_2,
		V5_3,
		Unknown = 255,
		// Other spellings callers use for the same versions.
		Version4_0 = V4_0,
		Version4_1 = V4_1,
		Version4_2 = V4_2
	}

	public enum LinkManagerVersion
	{
		V1_0b = 0,
		V1_1,
		V1_2,
		V2_0,
		V2_1,
		V3_0,
		V4_0,
		V4_1,
		V4_2,
		V5_0,
		V5_1,
		V5_2,
		V5_3,
		Unknown = 255
	}
}
