namespace Talralor.Bluetooth.Core
{
	/// <summary>
	/// Kind of a device address. The values are those of the address type field the connectivity
	/// firmware carries in the upper seven bits of its address byte (0 public, 1 random static,
	/// 2 resolvable private, 3 non-resolvable private, 0x7F anonymous). The other names are the
	/// same values under the spellings some callers use.
	/// </summary>
	public enum BluetoothAddressType
	{
		Public = 0x00,
		RandomStatic = 0x01,
		RandomPrivateResolvable = 0x02,
		RandomPrivateNonResolvable = 0x03,
		Anonymous = 0x7F,

		PublicAddress = Public,
		Static = RandomStatic,
		StaticRandom = RandomStatic,
		Private = RandomPrivateResolvable,
		ResolvablePrivate = RandomPrivateResolvable
	}
}
