namespace Talralor.Bluetooth.Common
{
	/// <summary>
	/// A value read from the controller as a raw bit mask (supported commands, supported features).
	/// </summary>
	public interface IHasBitmask
	{
		byte[] Bitmask { get; }
	}
}
