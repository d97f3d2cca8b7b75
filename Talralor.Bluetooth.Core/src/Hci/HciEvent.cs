/*
 * Names HCI event codes so that the event code byte of an incoming event can be cast and matched.
 * The last two members are aliases of earlier codes.
 */
namespace Talralor.Bluetooth.Core.Hci
{
	public enum HciEvent
	{
		DisconnectionComplete = 0x05,
		EncryptionChange = 0x08,
		CommandCompleted = 0x0e,
		CommandStatus = 0x0f,
		HardwareError = 0x10,
		NumberOfCompletedPackets = 0x13,
		DataBufferOverflow = 0x1a,
		EncryptionKeyRefreshComplete = 0x30,
		LeMetaEvent = 0x3e,
		VendorSpecific = 0xff,
		// Other spellings callers use for the same codes.
		CommandComplete = CommandCompleted,
		LeMeta = LeMetaEvent
	}
}
