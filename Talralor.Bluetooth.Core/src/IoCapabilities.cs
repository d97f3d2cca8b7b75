namespace Talralor.Bluetooth.Core
{
	/// <summary>
	/// SMP IO capability codes (Bluetooth Core Specification, Vol 3, Part H, 3.5.1).
	/// </summary>
	public enum IoCapabilities
	{
		DisplayOnly = 0x00,
		DisplayYesNo = 0x01,
		KeyboardOnly = 0x02,
		NoInputNoOutput = 0x03,
		KeyboardDisplay = 0x04
	}
}
