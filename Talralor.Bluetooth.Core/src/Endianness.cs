namespace Talralor.Bluetooth.Core
{
	/// <summary>
	/// Byte order of an address, UUID or key buffer. LittleEndian is HCI order (least significant
	/// byte first), BigEndian is display order (most significant byte first). Little and Big are
	/// the same values under the shorter names some callers use.
	/// </summary>
	public enum Endianness
	{
		LittleEndian = 0,
		BigEndian = 1,
		Little = LittleEndian,
		Big = BigEndian
	}
}
